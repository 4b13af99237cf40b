/*
 * Defines recorder input settings assets: each gets a GUID id on enable, reports the input type it
 * produces, and is marked for scene storage when its class carries StoreInSceneAttribute.
 * InputBinder names its input type as a string that is resolved at runtime.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Recorder
{
    public class InputBinder : RecorderInputSetting
    {
        [SerializeField]
        private string m_TypeName;

        public string typeName
        {
            get { return m_TypeName; }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentException("Invalid type name value being set!");
                m_TypeName = value;
            }
        }

        public override Type inputType
        {
            get
            {
                if (String.IsNullOrEmpty(typeName))
                    throw new Exception("Invalid/uninitialized type!");

                // Type.GetType returns null for a name it cannot resolve, such as a type in
                // another assembly named without its assembly.
                return Type.GetType(typeName);
            }
        }

        public override bool ValidityCheck(List<string> errors)
        {
            return false;
        }
    }

    public abstract class RecorderInputSetting : ScriptableObject
    {
        public string m_DisplayName;
        public string m_Id;

        public abstract Type inputType { get; }
        /// <summary>
        /// Looked up by reflection on the concrete subclass each time it is read.
        /// </summary>
        public bool storeInScene { get { return Attribute.GetCustomAttribute(GetType(), typeof(StoreInSceneAttribute)) != null; } }

        public abstract bool ValidityCheck(List<string> errors);

        protected virtual void OnEnable()
        {
            // An id only gets generated when it is missing, so an id loaded with the asset is
            // kept.
            if (string.IsNullOrEmpty(m_Id))
                m_Id = Guid.NewGuid().ToString();
        }
    }
}
