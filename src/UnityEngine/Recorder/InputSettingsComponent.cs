/*
 * Scene component holding a serialized list of recorder input settings.
 */
namespace UnityEngine.Recorder
{
    public class InputSettingsComponent : MonoBehaviour
    {
        public System.Collections.Generic.List<RecorderInputSetting> m_Settings;
    }
}
