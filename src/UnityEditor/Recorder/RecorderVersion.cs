namespace UnityEditor.Recorder {
    public class RecorderVersion : UnityEngine.ScriptableObject {
        public const string Version = "0.2";
        public const string Stage = "(experimental)";
        /// <summary>
        /// Build number is padded to four digits, so build 32 gives "0.2.0032".
        /// </summary>
        public static string Tag { get { return string.Format("{0}.{1:0000}", Version, BuildNumber); } }

        //increment number on new builds (i.e on submits to git)
        public static int BuildNumber = 32;
    }
}
