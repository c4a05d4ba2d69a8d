/*
 * One comment on a task, holding the step it belongs to, its time, the author's account and
 * display name, and the text, all packed into a single package segment.
 */
using System;

namespace BPM.Client
{
    public class CommentItem : BPMObject
    {
        /// <summary>
        /// The -1 stays in place until Read or the setter supplies a step.
        /// </summary>
        private int _stepid = -1;
        private DateTime _date;
        private string _account;
        private string _displayName;
        private string _comment;

        /// <summary>
        /// 如果为-1表示无效
        /// </summary>
        public int StepID
        {
            get { return _stepid; }
            set { _stepid = value; }
        }

        /// <summary>
        /// 提交时间
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// 提交人的 Account
        /// </summary>
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        /// <summary>
        /// 提交人的名称
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// 批注内容
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        #region IPackable 接口实现
        /// <summary>
        /// The field order here is the wire order: date, account, display name, comment, step ID.
        /// Read must consume the same sequence, so a new field goes at the same position in both
        /// methods.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_date);
            pkg.Write(_account);
            pkg.Write(_displayName);
            pkg.Write(_comment);
            pkg.Write(_stepid);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            // All five values come from one segment, read in the same order Write used.
            Segment segment = pkg.ReadSegment();
            segment.Read(ref _date);
            segment.Read(ref _account);
            segment.Read(ref _displayName);
            segment.Read(ref _comment);
            segment.Read(ref _stepid);
        }
        #endregion
    }
}
