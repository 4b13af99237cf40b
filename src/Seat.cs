/*
 * Represents one seat that a person can reserve or occupy. isOccupied covers both a reservation
 * and an occupant. beOccupied raises OnOccupiedChanged and, for rabbit-hole seats, hides the
 * person; beFreed clears both states and makes the occupant stand up. setAnimatorValues turns
 * sittingType into animator parameters, and the sittingType setter reapplies them for a person who
 * is sitting. After loading, the saved occupant is sat down again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class Seat : SerializedRawObject
{
    public bool isRabbitHoleSeat;

    /// <summary>
    /// Only saved when true, and cleared again by beFreed.
    /// </summary>
    [Serialized, DontSerializeIfValue(false)]
    private bool reserved;

    public Transform transform { get; private set; }
    public CachedTransform cachedTransform { get; private set; }

    [SerializedReference]
    public Person occupiedByPerson { get; private set; }

    private SittingType __sittingType;
    public SittingType sittingType
    {
        get
        {
            return __sittingType;
        }
        // Reapplies the animation at once if the occupant is currently sitting on this seat, so a
        // changed type shows without sitting down again.
        set
        {
            this.__sittingType = value;
            if(occupiedByPerson != null && occupiedByPerson.SittingOn == this)
            {
                setAnimatorValues(occupiedByPerson, occupiedByPerson.animator, occupiedByPerson.rightHand.IsCarryingItemInHand);
            }
        }
    }

    public event OnOccupiedChangedHandler OnOccupiedChanged;
    public delegate void OnOccupiedChangedHandler(Seat seat);

    public override bool canBeReferenced()
    {
        return true;
    }

    #region Enums

    public enum SittingType
    {
        BENCH = 0,

        NORMAL_RIDE = 4,
        FLAT = 5,
        HORSE = 6,
        CAR = 7,
        PEDALING = 8,
        MONORAIL_COASTER = 9,
        STEEPLE_FRONT = 10,
        STEEPLE_BACK = 11,

        ROWING = 100,

        STAND_NORMAL = 1000
    }

    #endregion

    public bool isOccupied
    {
        get
        {
            return reserved || occupiedByPerson != null;
        }
    }

    public void setTransform(Transform transform)
    {
        this.transform = transform;
        cachedTransform = new CachedTransform(transform);
    }

    public void kill()
    {
        cachedTransform.kill();
    }

    public void reserve()
    {
        reserved = true;
    }

    /// <summary>
    /// Handlers run after the occupant is stored, so they see the new state.
    /// </summary>
    public virtual void beOccupied(Person person)
    {
        occupiedByPerson = person;

        if (OnOccupiedChanged != null)
            OnOccupiedChanged(this);

        if (isRabbitHoleSeat)
        {
            person.setRendererEnabled(false);
        }
    }

    public virtual void beFreed()
    {
        reserved = false;

        if (occupiedByPerson != null)
        {
            if (isRabbitHoleSeat)
            {
                occupiedByPerson.setRendererEnabled(true);
            }

            // The occupant reference is cleared before standUp runs, so the seat already reads as
            // free while the person stands up.
            Person occupant = occupiedByPerson;
            occupiedByPerson = null;

            occupant.standUp(false);
        }
    }

    public void setAnimatorValues(Person person, Animator animator, bool IsCarryingItemInRightHand)
    {
        switch (this.sittingType)
        {
            case SittingType.STAND_NORMAL:
                if(person != null)person.setAnimationSpeedFromWalkingSpeed(0);
                animator.SetFloat(Person.animationParamWalkingSpeed, 0);
                animator.ResetTrigger(Person.animationTriggerSitDown);
                break;
            case SittingType.BENCH:
                // Bench poses are random: Random.Range with ints excludes 5, giving 0 to 4;
                // carrying something, having no Seating or having no backrest limits it to 2 to 4.
                Seating seating = transform.GetComponentInParent<Seating>();
                int minSittingType = 0;
                if (IsCarryingItemInRightHand || seating == null || !seating.hasBackRest) 
                    minSittingType = 2;
                var sittingType = UnityEngine.Random.Range(minSittingType, 5);
                animator.SetFloat(Person.animationParamSittingType, (float) sittingType);
                break;
            default:
                animator.SetFloat(Person.animationParamSittingType, (float) this.sittingType);
                break;
        }
        // Every type except standing resets the stand-up trigger and fires sit-down.
        if (this.sittingType != SittingType.STAND_NORMAL)
        {
            animator.ResetTrigger(Person.animationTriggerStandUp);
            animator.SetTrigger(Person.animationTriggerSitDown);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Deferred until loading finishes so the occupant and the transform cache are ready; the
        // cache is read first so the person sits at the current position.
        Deserializer.Instance.addAfterDeserializationHandler(() =>
        {
            if (occupiedByPerson != null)
            {
                cachedTransform.syncRead(false);
                this.occupiedByPerson.sitDownOn(this);
            }
        });
    }

    /// <summary>
    /// Sum of the cached x, y and z, for example (1,2,3) gives 6.
    /// </summary>
    public float getCachedTransformChecksum()
    {
        return cachedTransform.position.x + cachedTransform.position.y + cachedTransform.position.z;
    }
}
