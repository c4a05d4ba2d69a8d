using System;
using System.Data.Common;
using BPM.Server;
using BPM.Runtime;
using BPM.Resources;

namespace BPM.Client
{
    public class DataSourceServer : ExtServer
	{
		// This method deserializes the class.
		// We must read strings in the same order as they're written in Write method.
        public override void Read(Package pkg)
		{
            // Read and Write must keep the same field order: provider name, connection string,
            // then command timeout, after the base fields.
            Segment segment;

            // Base fields come first in the package, so this call must precede reading this
            // class's segment.
            base.Read(pkg);

            // read the segment
            segment = pkg.ReadSegment();

            // Read the params
            segment.Read(ref _providerName);

            // read connection string
            segment.Read(ref _connectionString);

            segment.Read(ref _commandTimeout);
		}

		// This method serializes the class.
		// Strings are written here in the same order as they are read in Read method.
		public override void Write(Package pkg)
		{
            base.Write(pkg);

			// create a new segment
			pkg.BeginSegment();

			// write the params
			pkg.Write(_providerName);

            // write connection string
            pkg.Write(_connectionString);

            // Adding a field means appending it here and in Read at the same position, or older
            // packages misalign.
            pkg.Write(_commandTimeout);

            // close segment
			pkg.EndSegment();
		}

		private int _commandTimeout;
		public int CommandTimeout
		{
			get { return _commandTimeout; }
			set { _commandTimeout = value; }
		}

		private string _connectionString = null;
		public string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}

		/// <summary>
		/// Checks if the server object is valid.
		/// </summary>
		public override bool IsValid
		{
			// Only the name and provider are checked; an empty connection string or zero timeout
			// still counts as valid.
			get { return NameChecker.IsValidObjectName(_name) && !String.IsNullOrEmpty(_providerName); }
		}

		private string _providerName;
		public string ProviderName
		{
			get { return _providerName; }
			set { _providerName = value; }
		}
	}

}
