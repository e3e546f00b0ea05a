/*
 * Holds a user's attributes, each typed as object, so a property takes any value, null included,
 * with no conversion or checking.
 */
namespace ExchgTaskRunner
{
    public class UserProperty
    {
        public object InitialName { get; set; }
        public object MiddleName { get; set; }
        public object ObjectID { get; set; }

        public object Identity { get; set; }
        public object RecipientDetails { get; set; }
        public object RecipientTypo { get; set; }
        public object WhenChanged { get; set; }
        #region [ common user]
        /// <summary>
        /// Like every other property, this is untyped, so no boolean value is enforced.
        /// </summary>
        public object AccountDisabled { get; set; }
        #endregion [ common user]

        public object Notes { get; set; }
        public object Manager { get; set; }
        public object Company { get; set; }
        public object WhenCreated { get; set; }
    }
}
