/*
 * Declares a two-member enum naming a choice between overwriting and renaming.
 */
namespace Mail_Analytics
{
    public enum OverwriteCondition
    {
        /// <summary>
        /// Being first, this is zero and the enum's default value.
        /// </summary>
        overwrite,
        rename
    }
}
