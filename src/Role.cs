/*
 * Fetches and updates roles over a BPM connection. Each static method builds a request package
 * from a request type and role name, sends it on the connection, receives the reply, and reads it
 * into a new or supplied object. Open fills the current instance, and FromFullName creates an
 * empty role and calls Open. UpdateRole sends the original name together with the role and its
 * member names, then reads the reply back into that role. RoleCollection lets package reading
 * create empty Role items and append them.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BPM.Client
{
  /// <summary>
    /// 角色类
  /// </summary>
  [DataContract]
  public class Role : _Role
  {
    /// <summary>
    /// 打开角色名，获取角色信息
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <param name="roleFullName">角色名</param>
    public virtual void Open(BPMConnection cn, string roleFullName)
    {
      Package pkg = new Package(PackageType.GetRole, roleFullName);
      pkg.Send(cn);
      // The reply is received on the same connection right after the send, so request and reply
      // are paired by their order on cn.
      Package rpkg = Package.Receive(cn);

      // Fills this instance from the reply instead of returning a new object.
      rpkg.Read(this);
    }

    /// <summary>
      /// 通过名字创建角色
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <param name="roleFullName">角色名</param>
    /// <returns>角色</returns>
    public static Role FromFullName(BPMConnection cn, string roleFullName)
    {
      Role role = new Role();

      // The role comes back filled by Open, which does the round trip with the server.
      role.Open(cn, roleFullName);
      return role;
    }

    /// <summary>
      /// 获取角色成员列表
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <param name="roleFullName">角色名</param>
    /// <returns>成员列表</returns>
    public static MemberCollection GetMembers(BPMConnection cn, string roleFullName)
    {
      Package pkg = new Package(PackageType.GetRoleMembers, roleFullName);
      pkg.Send(cn);
      Package rpkg = Package.Receive(cn);

      MemberCollection membs = new MemberCollection();
      // The reply is read into a fresh collection, so every call returns its own list.
      rpkg.Read(membs);

      return membs;
    }
    
    /// <summary>
      /// 获取上层OU
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <param name="roleFullName">角色名</param>
    /// <returns>上层OU</returns>
    public static OU GetParentOU(BPMConnection cn, string roleFullName)
    {
      Package pkg = new Package(PackageType.GetRoleParentOU, roleFullName);
      pkg.Send(cn);
      Package rpkg = Package.Receive(cn);

      OU ou = new OU();
      rpkg.Read(ou);
      // An empty or null name in the reply means there is no parent OU, so the caller gets null
      // instead of a blank OU.
      if (string.IsNullOrEmpty(ou.Name)) ou = null;

      return ou;
    }

    /// <summary>
    /// 更新角色
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <param name="orgRoleFullName">原角色名</param>
    /// <param name="role">角色对象</param>
    /// <param name="members">成员集合</param>
    /// <returns>角色</returns>
    public static Role UpdateRole(BPMConnection cn, string orgRoleFullName, Role role, BPMObjectNameCollection members)
    {
      Package pkg = new Package(PackageType.UpdateRole, orgRoleFullName, role, members);
      pkg.Send(cn);
      Package rpkg = Package.Receive(cn);

      // The reply is read into the role that was passed in, so the caller's object is updated and
      // the same reference is returned.
      rpkg.Read(role);
      return role;
    }

    /// <summary>
      /// 获取上层OU
    /// </summary>
    /// <param name="cn">BPMConnection</param>
    /// <returns>上层OU</returns>
    public OU GetParentOU(BPMConnection cn)
    {
      // Uses this role's FullName, which must already be set, for example by Open.
      return GetParentOU(cn, this.FullName);
    }
  }

  /// <summary>
    /// 角色集合
  /// </summary>
  public class RoleCollection : BPMList<Role>, IPackableCollection
  {
    #region IPackableCollection 成员

    /// <summary>
    /// Lets a package reader create an empty Role, fill it, and then hand it to InterAdd.
    /// </summary>
    public virtual IPackableItem GetNewItem()
    {
      return new Role();
    }

    public void InterAdd(IPackableItem value)
    {
      // The "as" cast turns a value that is not a Role into null before it is added.
      Add(value as Role);
    }

    #endregion
  }
}
