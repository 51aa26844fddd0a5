/*
 * Declares a callback type for received bytes, a two-member source enum and a name/file-name pair.
 */
namespace CylaZo
{
   public delegate void DelegateDecodeData(byte[] recvData);
    public enum SourceType
    {
      FARO_DISPLAY,
      EXPEDITION
    }

   public struct profile
   {
      public string Name;
      public string FileName;
   }
}
