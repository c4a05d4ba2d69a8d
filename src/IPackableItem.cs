namespace BPM
{
    /// <summary>
    /// An object that writes its own segments into a package and reads them back.
    /// </summary>
    public interface IPackableItem
    {
        void Write(BPM.Client.Package pkg);
        void Read(BPM.Client.Package pkg);
    }
}
