/*
 * A DLL plugin flow element naming an assembly, a type and a method, plus a method definition text
 * and a parameter collection. Write emits the base data, then one segment with the four strings,
 * then Params. Read mirrors that order but assigns the fields directly instead of going through
 * the setters.
 */
namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DllPluginNode : PluginNode
    {
        public DllPluginNode()
            : base(FlowElementType.DLLPlugin)
        {
        }

        private string _dllName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DllName
        {
            get { return _dllName; }
            set { _dllName = value; }
        }

        private string _typeName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        private string _methodName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        private string _methodDefine;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MethodDefine
        {
            get { return _methodDefine; }
            set { _methodDefine = value; }
        }

        private BPMParamInfoCollection _params;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BPMParamInfoCollection Params
        {
            get
            {
                // Params is created on first access, so Write and Read never get null. The four
                // string fields have no default and stay null until they are set or read.
                if (_params == null)
                    _params = new BPMParamInfoCollection();
                return _params;
            }
            set { _params = value; }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            // The four strings go inside the segment in this order, and Read's s.Read calls must
            // list them identically.
            pkg.Write(DllName);
            pkg.Write(TypeName);
            pkg.Write(MethodName);
            pkg.Write(MethodDefine);
            pkg.EndSegment();

            pkg.Write(Params);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _dllName);
            s.Read(ref _typeName);
            s.Read(ref _methodName);
            s.Read(ref _methodDefine);

            // Params sits outside the segment and is read from pkg into the lazily created
            // collection.
            pkg.Read(Params);
        }
    }
}
