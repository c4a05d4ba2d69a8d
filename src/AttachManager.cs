/*
 * Asks the server over a BPMConnection for an attachment path or an attachment list, keyed by
 * either a draft Guid or a task id plus a store path. Each method builds a Package naming the
 * request and sends it. It then reassigns pkg to the reply received on the same connection and
 * reads the answer from that reply. No state is kept between calls.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;

using BPM;


namespace BPM.Client 
{
    public class AttachManager
    {

        
        #region 操作的函数

        /// <summary>
        /// 切换附件路径
        /// </summary>
        /// <param name="cn">对象</param>
        /// <param name="draftGuid">草稿Guid</param>
        /// <param name="storePath">准备切换到的存储路径</param>
        /// <returns>附件路径</returns>
        public static string GetAttachmentPath(BPMConnection cn, Guid draftGuid, string storePath)
        {
            string path = string.Empty;
            // The request carries the request type, the draft Guid and the target store path, in
            // that order.
            Package pkg = new Package(PackageType.GetAttachmentsPath,
                                       draftGuid,
                                       storePath);
            pkg.Send(cn);
            pkg = Package.Receive(cn);
            // The path is taken from the reply's first segment; the string.Empty start value is
            // only the ref target handed to Read.
            pkg.ReadSegment().Read(ref path);
            return path;
        }


        /// <summary>
        /// 切换附件路径
        /// </summary>
        /// <param name="cn">对象</param>
        /// <param name="taskid">步骤ID</param>
        /// <param name="storePath">准备切换到的存储路径</param>
        /// <returns>附件路径</returns>
        public static string GetAttachmentPath(BPMConnection cn, int taskid, string storePath)
        {
            string path = string.Empty;
            // This is the same exchange as the Guid overload, but the request type identifies the
            // attachment by task id instead of by draft.
            Package pkg = new Package(PackageType.GetAttachmentsPathTaskId,
                                       taskid,
                                       storePath);
            pkg.Send(cn);
            pkg = Package.Receive(cn);
            pkg.ReadSegment().Read(ref path);
            return path;
        }

        /// <summary>
        /// 获取环节附件清单
        /// </summary>
        /// <param name="cn">对象</param>
        /// <param name="draftGuid">草稿Guid</param>
        /// <param name="storePath">附件存储的路径</param>
        /// <returns>文件清单</returns>
        public static BPMObjectNameCollection GetAttachments(BPMConnection cn, Guid draftGuid, string storePath)
        {
            BPMObjectNameCollection attachments;
            Package pkg = new Package(PackageType.GetAttachmentsList,
                                       draftGuid,
                                       storePath);
            pkg.Send(cn);
            pkg = Package.Receive(cn);
            // An empty collection is created first and then filled from the reply package by Read.
            attachments = new BPMObjectNameCollection();
            pkg.Read(attachments);
            return attachments;
        }

        /// <summary>
        /// 获取环节附件清单
        /// </summary>
        /// <param name="cn">对象</param>
        /// <param name="taskid">步骤ID</param>
        /// <param name="storePath">附件存储路径</param>
        /// <returns>文件清单</returns>
        public static BPMObjectNameCollection GetAttachments(BPMConnection cn, int taskid, string storePath)
        {
            BPMObjectNameCollection attachments;
            // This is the task-id form of the list request; the reply is read the same way as in
            // the Guid overload.
            Package pkg = new Package(PackageType.GetAttachmentsListTaskId,
                                       taskid,
                                       storePath);
            pkg.Send(cn);
            pkg = Package.Receive(cn);
            attachments = new BPMObjectNameCollection();
            pkg.Read(attachments);
            return attachments;
        }
        #endregion
    }
}
