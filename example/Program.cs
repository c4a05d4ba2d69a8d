// An example of the client library against a running BPM server (or the stand-in):
//   mono example/bin/Debug/net48/Example.exe <host> <port> <account>
using System;
using System.IO;
using BPM.Client;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe <host> <port> <account>");
                return 2;
            }
            BPMConnection cn = new BPMConnection();
            cn.Open(args[0], int.Parse(args[1]), args[2]);
            try
            {
                AddToOrg(cn, "Example", args[2]);
                BPMProcess process = SaveAndLoadProcess(cn, "Leave");
                PostAndApprove(cn, process);
            }
            finally
            {
                cn.Close();
            }
            return 0;
        }

        /// <summary>
        /// Creates the OU (once) with the account as its member (once) and prints the member.
        /// </summary>
        private static void AddToOrg(BPMConnection cn, string orgName, string account)
        {
            OU org = OU.FromFullName(cn, orgName);
            if (string.IsNullOrEmpty(org.Name))
                org = org.CreateOrg(cn, orgName, new OU { Name = orgName });
            Member member = Member.TryGetMember(cn, org.FullName + "/" + account);
            if (member == null)
                member = org.AddMember(cn, null, new Member(), new User { Account = account, DisplayName = account }, null, null, null);
            Console.WriteLine("OU {0} has member {1}", org.FullName, member.FullName);
        }

        /// <summary>
        /// Saves a small definition (start, activity, end) as a new version on the server and to a
        /// file, then loads it back from the server and prints it.
        /// </summary>
        private static BPMProcess SaveAndLoadProcess(BPMConnection cn, string name)
        {
            BPMProcess process = new BPMProcess();
            process.Nodes.Add(new StartNode { Name = "Start" });
            process.Nodes.Add(new ActivityNode { Name = "Approve" });
            process.Nodes.Add(new EndNode { Name = "End" });
            process.Links.Add(new Link { FromNodeName = "Start", ToNodeName = "Approve" });
            process.Links.Add(new Link { FromNodeName = "Approve", ToNodeName = "End" });

            process.SaveAsNewVersion(cn, name, false);
            string file = Path.Combine(Path.GetTempPath(), name + ".bpm");
            process.Save(file, true);
            Console.WriteLine("Saved {0} version {1} on the server and to {2}", process.Name, process.Version, file);

            BPMProcess loaded = new BPMProcess();
            loaded.Load(cn, process.Name, process.Version);
            Console.WriteLine("Loaded {0} version {1}:", loaded.Name, loaded.Version);
            foreach (ProcessNode node in loaded.Nodes)
                Console.WriteLine("  node {0} ({1})", node.Name, node.GetType().Name);
            foreach (Link link in loaded.Links)
                Console.WriteLine("  link {0} -> {1}", link.FromNodeName, link.ToNodeName);
            return loaded;
        }

        /// <summary>
        /// Posts a task of the process, approves its open step and prints the task's steps and
        /// comments.
        /// </summary>
        private static void PostAndApprove(BPMConnection cn, BPMProcess process)
        {
            int taskid = BPMProcess.Post(cn, "<Post><ProcessName>" + process.Name + "</ProcessName></Post>").TaskID;
            Console.WriteLine("Posted task {0}", taskid);
            foreach (BPMProcStep step in BPMTask.GetUnFinishedHumanSteps(cn, taskid))
                BPMProcStep.Approve(cn, step.StepID, "Approved by the example");

            Console.WriteLine("Steps of task {0}:", taskid);
            foreach (BPMProcStep step in BPMTask.GetAllSteps(cn, taskid))
                Console.WriteLine("  step {0} {1}, owner {2}, handled by {3}", step.StepID, step.NodeName, step.OwnerDisplayName, step.HandlerDisplayName);
            Console.WriteLine("Comments of task {0}:", taskid);
            foreach (CommentItem comment in BPMTask.GetComments(cn, taskid))
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss} {1} on step {2}: {3}", comment.Date, comment.Account, comment.StepID, comment.Comment);
        }
    }
}
