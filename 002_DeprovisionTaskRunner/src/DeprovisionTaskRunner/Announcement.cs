namespace IxneVio
{
    /// <summary>The module version kinds CheckEval passes to the licence evaluation.</summary>
    public static class Announcement
    {
        public enum ModuleVerType : short
        {
            VerF
        }
    }
}
