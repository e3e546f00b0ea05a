/*
 * Plain data holder pairing a folder identifier with its mailbox string, with no validation.
 */
namespace MailExport
{
  public class FolderDetails
  {
    public string FolderId { get; set;}
    public string MailBox { get; set;}
  }
}
