using System;
using UnityEngine;

[CommandData]
public class EffectEntry : SerializedRawObject
{
   /// <summary>
   /// An entry binds a timeline slot (lane, time, duration) to an effect. The effect is resolved
   /// lazily from the serialized target.
   /// </summary>
   public delegate void OnAssign(SerializedMonoBehaviour target, IEffect effect);
   public delegate void OnBeforeDurationChanged(EffectEntry effectEntry, float duration);
   public delegate void OnDurationChanged(EffectEntry effectEntry, float duration);

   [Serialized]
   public string uuid;
   
   public event OnAssign onAssign;
   public event OnBeforeDurationChanged onBeforeDurationChanged;
   public event OnDurationChanged onDurationChanged;
   public event EffectEntry.OnSettingsChanged onSettingsChanged;
   public event EffectEntry.OnAfterSettingsChanged onAfterSettingsChanged;
   
   /// <summary>
   /// Effect settings used by launchable fireworks
   /// </summary>
   public abstract class AbstractSettings : SerializedRawObject
   {
      /// <summary>
      /// Make a copy of the settings
      /// </summary>
      /// <returns>copy of these settings</returns>
      public abstract EffectEntry.AbstractSettings copy();
   }

   public delegate void OnSettingsChanged();
   public delegate void OnAfterSettingsChanged();
   
   //the lane that this effect entry belongs to. [important] In unity the top lane is 0 index and in the effects box array the bottom
   //lane is 0 index. The EffectTimeline abstracts that.
   [Serialized]
   public int lane;
   
   //the time of the entry in seconds. Multiple both to make it a quarter note for example
   [Serialized]
   public float time;
   
   //the duration of the execution in seconds. Multiple both to make it a quarter note for example
   [Serialized]
   public float duration;

   /// <summary>
   /// Special settings used by certain effects
   /// </summary>
   /// <example>Fireworks</example>
   [Serialized] 
   public AbstractSettings settings { get; private set; }
   
   //the SerializedMonoBehaviour that contains the IEffect interface
   [Serialized]
   private SerializedMonoBehaviour target;
   
   public bool isAssigned
   {
      get
      {
         return target != null; //must be != since it's using an UnityEngine.Object
      }
   }

   private bool initialized;
   
   private IEffect effect;

   public SerializedMonoBehaviour getTarget()
   {
      return target;
   }
   
   public IEffect getEffect()
   {
      // After a load only target is restored, so the first getEffect resolves the IEffect from it.
      if(!initialized)
      {
         initialize();
      }

      return effect;
   }

   public void clearEffect()
   {
      effect = null;
      target = null;
      // Marked initialized so a later getEffect does not try to resolve the now-null target again.
      initialized = true;
      onAssign?.Invoke(target, effect);
   }

   public void setEffect(IEffect effect, bool isCopy = false)
   {
      // Checks whether there was no effect before, so default setup (such as the starting
      // duration) runs only on the first assignment and never for copies, which keep the copied
      // values.
      bool isNewEffect = this.effect == null;
      this.effect = effect;
      
      if(effect != null)
      {
         target = effect.getEffectBehaviour();
      }
      else
      {
         target = null;
      }

      if (this.effect != null && isNewEffect && !isCopy)
      {
         this.effect.initializeOnFirstAssignment(this);
      }
      
      initialized = true;
      onAssign?.Invoke(target, this.effect);
   }

   public void setDuration(float duration)
   {
      // The before-event sees the old duration still on the entry and the new value as the
      // argument.
      onBeforeDurationChanged?.Invoke(this, duration);
         
      this.duration = duration;

      onDurationChanged?.Invoke(this, duration);
   }

   public void setSettings(AbstractSettings settings)
   {
      this.settings = settings;
      onSettingsChanged?.Invoke();
   }

   public void triggerAfterSettingsChanged()
   {
      onAfterSettingsChanged?.Invoke();
   }
   
   public void initialize()
   {
      if(initialized)
      {
         return;
      }
      
      initialized = true;
      
      if(target != null)
      {
         effect = target.GetComponent<IEffect>();

         // A target that no longer carries an IEffect is dropped, so isAssigned becomes false.
         if(effect == null)
         {
            target = null;
         }
      }
   }

   public void generateAndSetUUID(RandomState randomState)
   {
      uuid = generateUUID(randomState);
   }

   public string generateUUID(RandomState randomState)
   {
      return UUID.generate(randomState, 12);   
   }
   
   public float endTime
   {
      get
      {
         return time + duration;
      }
   }
}
