/*
 * Keeps a recorder's settings in a serialized field of its own settings type.
 */
namespace UnityEngine.Recorder
{
    public abstract class GenericRecorder<TSettings> : Recorder where TSettings : RecorderSettings
    {
        [SerializeField]
        protected TSettings m_Settings;

        public override RecorderSettings settings
        {
            get { return m_Settings; }
            // Assigning a settings object of any other type throws InvalidCastException.
            set { m_Settings = (TSettings)value; }
        }
    }
}
