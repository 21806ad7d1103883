// Stand-in for Unity's QualitySettings: remembers the chosen quality level; renders nothing.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_level;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index) => s_level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_level = index;
    }
}
