/*
 * Adds user, password and default database to the base server settings and moves them through a
 * Package. Write emits the base fields, then one segment holding these three values, and Read must
 * consume them in that same order.
 */
using System;

namespace BPM.Client
{
    public class SQLServer: ExtServer
    {
        public SQLServer() : base(ServerType.SQLServer)
        {
        }

        public override void Read(Package pkg)
        {
            Segment s;

            base.Read(pkg);

            // User and password are read only while the segment still has data, otherwise keeping
            // their current values; the default database is read regardless.
            s = pkg.ReadSegment();
            if (s.HasData)
                s.Read(ref _user);
            if (s.HasData)
                s.Read(ref _password);

            s.Read(ref _defaultDB);
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.Write(_user);
            pkg.Write(_password);
            pkg.Write(_defaultDB);
            pkg.EndSegment();
        }

        public String DefaultDB
        {
            get { return _defaultDB; }
            set { _defaultDB = value; }
        }
        
        public override Boolean IsValid
        {
            get
            {
                // Password may be empty; host, user and default database may not.
                return (!String.IsNullOrEmpty(_host) &&
                    !String.IsNullOrEmpty(_user) &&
                    !String.IsNullOrEmpty(_defaultDB) &&
                    NameChecker.IsValidObjectName(_name));
            }
        } 

        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public String User
        {
            get { return _user; }
            set { _user = value; }
        }
    }
}
