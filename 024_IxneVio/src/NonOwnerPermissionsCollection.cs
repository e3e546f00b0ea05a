/*
 * A plain holder for a display name and SMTP address, with a parameterless constructor and
 * settable properties.
 */
namespace IxneVio
{
    public class NonOwnerPermissionsCollection
    {
        #region default constuctor
        public NonOwnerPermissionsCollection()
        {
        }
        #endregion
        #region Properties
        public string DisplayName { get; set; }
        public string SmtpAddress { get; set; }
        #endregion
    }
}
