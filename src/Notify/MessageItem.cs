using BPM.Client;

namespace BPM.Client.Notify
{
    /// <summary>
    /// A message a step sends; Inheri says whether it follows the process's message settings.
    /// </summary>
    public class MessageItem : BPMObject
    {
        private bool _inheri = true;

        public bool Inheri
        {
            get { return _inheri; }
            set { _inheri = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_inheri);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            pkg.ReadSegment().Read(ref _inheri);
        }
    }

    public class MessageItemCollection : PackableList<MessageItem>
    {
    }
}
