/*
 * A FileAdapter flow element with a server name, a file filter, prefix, postfix and path
 * templates, an overwrite flag and a list of attachment field names. Prefix, Postfix and Path are
 * exposed as strings but stored as AspxBlock objects, so every set builds a new block and every
 * get returns that block's text. Write emits a version-2 segment of scalar fields followed by
 * AttachmentFields. Read also accepts older segments that have no field list after them.
 */
using System;
using BPM.Client.Json.Converters;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FileAdapterNode : AdapterNode
    {
        public FileAdapterNode()
            : base(FlowElementType.FileAdapter)
        {
        }

        /// <summary>
        /// 服务器名称
        /// </summary>
        private string _serverName = string.Empty;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        /// <summary>
        /// 附件的字段名列表
        /// </summary>
        private BPMObjectNameCollection _attachmentFields;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BPMObjectNameCollection AttachmentFields
        {
            get
            {
                if (_attachmentFields == null)
                    _attachmentFields = new BPMObjectNameCollection();
                return _attachmentFields;
            }
            set { _attachmentFields = value; }
        }

        /// <summary>
        /// 过滤器
        /// </summary>
        private string _filter = "*.*";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// 附件文件前缀
        /// </summary>
        private AspxBlock _prefix = new AspxBlock();
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Prefix
        {
            get
            {
                // Returns null only when the field holds no block. The initializer and the setter
                // always assign one.
                if (_prefix == null)
                    return null;
                return _prefix.AspxText;
            }
            set { _prefix = new AspxBlock(value); }
        }

        /// <summary>
        /// 附件文件后缀
        /// </summary>
        private AspxBlock _postfix = new AspxBlock("_<%=CurStep.ParentTask.TaskID%>");
        /// <summary>
        /// Unlike Prefix and Path, the postfix starts with a non-empty template text rather than an
        /// empty block.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Postfix
        {
            get
            {
                if (_postfix == null)
                    return null;
                return _postfix.AspxText;
            }
            set { _postfix = new AspxBlock(value); }
        }

        /// <summary>
        /// 附件保存路径
        /// </summary>
        private AspxBlock _path = new AspxBlock();
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Path
        {
            get
            {
                if (_path == null)
                    return null;
                return _path.AspxText;
            }
            set { _path = new AspxBlock(value); }
        }

        /// <summary>
        /// 如果已存在附件，是否覆盖
        /// </summary>
        private bool _overwrite = false;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Overwrite
        {
            get { return _overwrite; }
            set { _overwrite = value; }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            // Version 2 tells Read that AttachmentFields follows this segment. Lowering the
            // version would make Read skip that list even though it is still written.
            pkg.BeginSegment(2);
            pkg.Write(_serverName);
            pkg.Write(_filter);
            // The AspxBlock objects themselves are written, not their text, and Read assigns them
            // back into the same fields through ref.
            pkg.Write(_prefix);
            pkg.Write(_postfix);
            pkg.Write(_path);
            pkg.Write(_overwrite);
            pkg.EndSegment();

            pkg.Write(AttachmentFields);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _serverName);
            s.Read(ref _filter);
            s.Read(ref _prefix);
            s.Read(ref _postfix);
            s.Read(ref _path);
            s.Read(ref _overwrite);

            // Segments below version 2 have no attachment list after them, so AttachmentFields
            // keeps its current contents. Reading the list only for version 2 and later keeps the
            // stream aligned.
            if (s.Version >= 2)
                pkg.Read(AttachmentFields);
        }
    }
}
