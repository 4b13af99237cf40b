/*
 * Holds the serialized list of effect entries plus an index from uuid to entry. Each add, remove,
 * move, resize or effect assignment raises its own event and then calls markAsDirty, which fires
 * onMarkAsDirty. An entry's duration change also leads to markAsDirty. After loading, deserialize
 * gives a uuid to each entry that lacks one, and initialize must run before uuid lookups to fill
 * the index and subscribe to duration changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectTimeline : SerializedRawObject {
  public delegate void OnBeforeAssign(EffectEntry entry, SerializedMonoBehaviour target, IEffect effect);
  public delegate void OnAssign(EffectEntry entry, SerializedMonoBehaviour target, IEffect effect);
  public delegate void OnMarkAsDirty();
  public delegate void OnEntryAdded(EffectEntry entry);
  public delegate void OnEntryRemoved(EffectEntry entry);
  public delegate void OnEntryMoved(EffectEntry entry);
  public delegate void OnBeforeEntryMoved(EffectEntry entry);

  public event OnBeforeAssign onBeforeEntryAssigned;
  public event OnAssign onEntryAssigned;
  public event OnMarkAsDirty onMarkAsDirty;
  public event OnEntryAdded onEntryAdded;
  public event OnEntryRemoved onEntryRemoved;
  public event OnEntryMoved onEntryMoved;
  public event OnBeforeEntryMoved onBeforeEntryMoved;

  [Serialized] public List<EffectEntry> entries = new List<EffectEntry>();
  
  private Dictionary<string, EffectEntry> uuidEntries = new Dictionary<string, EffectEntry>();

  public void initialize() {
    foreach (EffectEntry effectEntry in entries) {
      effectEntry.onDurationChanged += onEntryDurationChanged;
      // The indexer is used here, so with duplicate uuids the later entry overwrites the earlier
      // one in the index.
      uuidEntries[effectEntry.uuid] = effectEntry;
    }
  }
  
  public bool tryGetEntryByUUID(string uuid, out EffectEntry effectEntry) {
    return uuidEntries.TryGetValue(uuid, out effectEntry);
  }

  public void assignEntryEffect(EffectEntry entry, IEffect effect) {
    // The before-event receives the effect being replaced, and the after-event receives the new
    // one.
    onBeforeEntryAssigned?.Invoke(entry, entry.getTarget(), entry.getEffect());
    entry.setEffect(effect, false);
    onEntryAssigned?.Invoke(entry, entry.getTarget(), entry.getEffect());
    
    markAsDirty();
  }

  public void addEntry(EffectEntry entry) {
    // Duplicate uuids are rejected before any list or event changes.
    if (tryGetEntryByUUID(entry.uuid, out EffectEntry existingEntry)) {
      throw new Exception($"Entry with uuid {entry.uuid} already exists");
    }

    entry.onDurationChanged += onEntryDurationChanged;
    entries.Add(entry);
    uuidEntries[entry.uuid] = entry;
    
    onEntryAdded?.Invoke(entry);
    
    markAsDirty();
  }

  public void removeEntry(EffectEntry entry) {
    // Events and dirty marking still happen even if the entry was not in the list.
    uuidEntries.Remove(entry.uuid);
    
    entry.onDurationChanged -= onEntryDurationChanged;
    entries.Remove(entry);
    
    onEntryRemoved?.Invoke(entry);
    
    markAsDirty();
  }

  public void moveEntry(EffectEntry entry, float time, int lane) {
    onBeforeEntryMoved?.Invoke(entry);
    entry.time = time;
    entry.lane = lane;
    
    onEntryMoved?.Invoke(entry);
    
    markAsDirty();
  }
  
  public void resizeEntry(EffectEntry entry, float time, float duration) {
    // moveEntry already marks the timeline dirty; the duration change can mark it again through
    // onEntryDurationChanged.
    moveEntry(entry, time, entry.lane);
    entry.setDuration(duration);
  }

  private void onEntryDurationChanged(EffectEntry effectEntry, float duration) {
    markAsDirty();
  }

  public void markAsDirty() {
    onMarkAsDirty?.Invoke();
  }

  public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
    base.deserialize(context, values);
    foreach (EffectEntry effectEntry in entries) {
      if (effectEntry.uuid == null)
        effectEntry.generateAndSetUUID(RandomGenerator.Instance());
    }
  }
}
