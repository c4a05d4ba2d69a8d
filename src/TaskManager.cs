/*
 * Static helpers for task drafts. Each builds a package keyed by the draft's GUID, sends it on the
 * connection, and waits for the reply without reading any data from it.
 */
using System;


namespace BPM.Client
{
    public class TaskManager
    {
        /// <summary>
        /// 删除草稿
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="draftGuid"></param>
        public static void DeleteDraft(BPMConnection cn, Guid draftGuid)
        {
            Package pkg = new Package(PackageType.Wf_DraftTaskDel, draftGuid);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 更新草稿名称
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="draftGuid"></param>
        /// <param name="name"></param>
        public static void UpdateDraftName(BPMConnection cn, Guid draftGuid, string name)
        {
            // The new name travels after the GUID in the same request. Nothing in the reply is
            // read, so the method returns no confirmation of the new name.
            Package pkg = new Package(PackageType.Wf_DraftTaskUpdataName, draftGuid, name);
            pkg.Send(cn);
            Package.Receive(cn);
        }
    }
}
