/*
 * Defines three flow-node types that add their own settings to a base node and persist them
 * through Package. Each Write calls the base Write first and then adds one segment of its own.
 * Each Read calls the base Read and then reads that segment back field by field. So the Write and
 * Read of a class must list the same fields in the same order, or every later field is read out of
 * place. SnapshotNode and SQLPluginNode hold their text in AspxBlock wrappers and expose it as
 * plain strings marked for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BPM.Client {
    [DataContractAttribute()]
    public class SnapshotNode : AutoProcessNode {
        /// <summary>
        /// Starts as an empty block, so Write has a value to emit even when VersionDesc was never
        /// set.
        /// </summary>
        private AspxBlock _versiondesc = new AspxBlock();

        public SnapshotNode() : 
                base(FlowElementType.Snapshot) {
        }

        [DataMemberAttribute()]
        public string VersionDesc {
            get {
                // The field only becomes null if a Read stores null into it. In that case the
                // getter returns null instead of throwing.
                if ((_versiondesc == null))
                    return null;
                return _versiondesc.AspxText;
            }
            set {
                // Each assignment replaces the block with a new one built from the string. Unlike
                // CommandText, this passes true as the second argument.
                _versiondesc = new AspxBlock(value, true);
            }
        }

        public override void Write(Package pkg) {
            base.Write(pkg);
            pkg.BeginSegment();
            pkg.Write(_versiondesc);
            pkg.EndSegment();
        }

        public override void Read(Package pkg) {
            base.Read(pkg);
            // Reads the one segment that Write below produces, after the base class has taken its
            // own data from the package.
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _versiondesc);
        }
    }
	
    #region SplitNode
	
    public class SplitNode : AutoProcessNode {
		
        /// <summary>
        /// None is kept until SplitType is assigned, and that is the value written for a node that
        /// was never configured.
        /// </summary>
        private PathSplitType _splitType = PathSplitType.None;
		
        public SplitNode() : base(FlowElementType.Split) {
        }
		
        public PathSplitType SplitType {
            get {
                return _splitType;
            }
            set {
                _splitType = value;
            }
        }
		
        public override void Write(Package pkg) {
            base.Write(pkg);
            pkg.BeginSegment();
            // Written with WriteIEnum, and read back into the typed field by Read.
            pkg.WriteIEnum(_splitType);
            pkg.EndSegment();
        }
		
        public override void Read(Package pkg) {
            base.Read(pkg);
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _splitType);
        }
    }
    #endregion
	
    [DataContractAttribute()]
    public class SQLPluginNode : PluginNode {
        private string _datasourceName = "Default";

        /// <summary>
        /// Stays null until CommandText is set, so Write can emit a null block and the getter then
        /// returns null.
        /// </summary>
        private AspxBlock _commandText = null;

        public SQLPluginNode() : 
                base(FlowElementType.SQLPlugin) {
        }

        [DataMemberAttribute()]
        public string DataSourceName {
            get {
                return this._datasourceName;
            }
            set {
                this._datasourceName = value;
            }
        }

        [DataMemberAttribute()]
        public string CommandText {
            get {
                if ((this._commandText == null))
                    return null;
                return this._commandText.AspxText;
            }
            set {
                this._commandText = new AspxBlock(value);
            }
        }

        public override void Write(Package pkg) {
            base.Write(pkg);
            pkg.BeginSegment();
            // An empty string is written first so the segment keeps three fields. Read consumes
            // that first field into a local variable and discards it before reading the data
            // source name.
            pkg.Write("");
            pkg.Write(this._datasourceName);
            pkg.Write(_commandText);
            pkg.EndSegment();
        }

        public override void Read(Package pkg) {
            // Holds the first field of the segment only so the reads that follow line up with the
            // layout Write produces.
            string unusedPluginServerName = null;
            base.Read(pkg);
            Segment seg = pkg.ReadSegment();
            seg.Read(ref unusedPluginServerName);
            seg.Read(ref _datasourceName);
            seg.Read(ref _commandText);
        }
    }
}
