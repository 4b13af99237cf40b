/*
 * Keeps a pool of departed guests, normally capped at 500, so they can come back later. Entries
 * live in a serialized list, used for random picks, and in a hash set that is not serialized, used
 * for duplicate checks. addReturningGuest snapshots a guest, ignores duplicates and evicts random
 * unprotected entries when the pool is full. retrieveReturningGuest removes and returns a random
 * entry. Both collections must always change together, and onDeserialized must run after loading
 * to rebuild the set.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class ReturningGuests {
    [ProtoMember(1)]
    private List<ReturningGuest> returningGuests = new List<ReturningGuest>();
    private HashSet<ReturningGuest> returningGuestsSet = new HashSet<ReturningGuest>();
    
    private const int maxReturningGuests = 500;

    /// <summary>
    /// Equality ignores visits and both flags, so a guest already in the pool is neither re-added
    /// nor updated.
    /// </summary>
    public void addReturningGuest(Guest guest) {
        ReturningGuest returningGuest = new ReturningGuest();
        returningGuest.seed = guest.seed;
        returningGuest.uniqueID = guest.uniqueID;
        returningGuest.visits = guest.visits;
        returningGuest.isFavorite = guest.isFavorite;
        returningGuest.triggerExperienceNotifications = guest.triggerExperienceNotifications;
        returningGuest.forename = guest.forename;
        returningGuest.surname = guest.surname;
        returningGuest.nickname = guest.nickname;
        
        if (returningGuestsSet.Contains(returningGuest))
        {
            return;   
        }

        // The scan starts at a random index and wraps around. It removes entries that are neither
        // favorite nor notification-triggering until the count drops below the cap, which normally
        // removes one.
        if (returningGuests.Count >= maxReturningGuests) {
            int start = RandomGenerator.Instance().Range(0, returningGuests.Count);
            for (int i = 0; i < returningGuests.Count; i++) {
                int index = (i + start) % returningGuests.Count;

                var entry = returningGuests[index];
                
                //specifically triggered ones should persist
                if (entry.isFavorite || entry.triggerExperienceNotifications) {
                    continue;
                }
                
                returningGuests.RemoveAt(index);
                returningGuestsSet.Remove(entry);
                i--;
                if (returningGuests.Count < maxReturningGuests) {
                    break;
                }
            }
        }

        // If every entry is protected the pool stays full. A plain guest is then dropped, but a
        // favorite or notification-triggering guest is still added, so the count can exceed 500.
        if (returningGuests.Count >= maxReturningGuests 
            && !guest.isFavorite 
            && !guest.triggerExperienceNotifications) {
            return;
        }

        returningGuests.Add(returningGuest);
        returningGuestsSet.Add(returningGuest);
    }


    public ReturningGuest retrieveReturningGuest() {
        if (returningGuests.Count <= 0) {
            return null;
        }
        
        int index = RandomGenerator.Instance().Range(0, returningGuests.Count);

        ReturningGuest result = returningGuests[index];
        returningGuests.RemoveAt(index);
        returningGuestsSet.Remove(result);

        return result;
    }

    public void onDeserialized() {
        returningGuestsSet.Clear();
        // Walking backwards lets RemoveAt leave unvisited indices intact. When an entry appears
        // twice, the later copy is kept and earlier ones are removed.
        for (int i = returningGuests.Count - 1; i >= 0; i--) {
            var returningGuest = returningGuests[i];

            if (!returningGuestsSet.Add(returningGuest)) {
                returningGuests.RemoveAt(i);
            }
        }
    }


    public void drawDebug() {
        GUILayout.Label("Total: " + returningGuests.Count);
        int i = 0;
        foreach (ReturningGuest guest in returningGuests) {
            GUILayout.Label(i++ + ": " + guest);
        }
    }
    
    
    [ProtoContract]
    public class ReturningGuest {
        [ProtoMember(1)]
        public int seed;
        [ProtoMember(2)]
        public int uniqueID = -1;
        [ProtoMember(3)]
        public int visits;
        [ProtoMember(4)]
        public bool isFavorite;
        [ProtoMember(5)]
        public bool triggerExperienceNotifications;
        [ProtoMember(6)]
        public string forename;
        [ProtoMember(7)]
        public string surname;
        [ProtoMember(8)]
        public string nickname;
        
        /// <summary>
        /// Visits, isFavorite and triggerExperienceNotifications take no part, so snapshots of one
        /// guest taken at different visit counts are equal.
        /// </summary>
        protected bool Equals(ReturningGuest other)
        {
            return seed == other.seed &&
                   uniqueID == other.uniqueID &&
                   forename == other.forename &&
                   surname == other.surname &&
		   nickname == other.nickname;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ReturningGuest) obj);
        }

        /// <summary>
        /// Hashes exactly the fields Equals compares, so equal entries hash alike. Unchecked lets
        /// the multiply-by-397 overflow wrap, and null names contribute 0.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var hashCode = seed;
                hashCode = (hashCode * 397) ^ uniqueID;
                hashCode = (hashCode * 397) ^ (forename != null ? forename.GetStableHashCode() : 0);
                hashCode = (hashCode * 397) ^ (surname != null ? surname.GetStableHashCode() : 0);
                hashCode = (hashCode * 397) ^ (nickname != null ? nickname.GetStableHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString() {
            // Example: seed 12, forename Ann, nickname Bee and surname Cole give 12 | Ann "Bee"
            // Cole, while a null or empty nickname gives 12 | Ann Cole.
            return seed + " | " + forename + " " + (nickname != null && nickname.Length > 0 ? "\"" + nickname + "\" " : "") + surname;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so any change made through it must be mirrored in the
    /// hash set.
    /// </summary>
    internal List<ReturningGuest> getReturningGuestsList()
    {
        return returningGuests;
    }

    internal HashSet<ReturningGuest> getReturningGuestsHashSet()
    {
        return returningGuestsSet;
    }
}
