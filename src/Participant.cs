/*
 * A task recipient whose expression is a CodeBlock, with a display name that can resolve a
 * flow-variable user to a friendly name through the server.
 */
namespace BPM.Client
{
	/// <summary>
    /// 任务接收者
	/// </summary>
    [System.Runtime.Serialization.DataContract]
	public class Participant : _Participant
	{
		public Participant()
		{
			this._express = new CodeBlock();
		}
        /// <summary>
        /// 接收者代码块
        /// </summary>
		public CodeBlock CodeBlock
		{
			get
			{
				return this._express;
			}
			set
			{
				this._express = value;
			}
		}

        /// <summary>
        /// 获取参与者的标识名
        /// </summary>
        [System.Runtime.Serialization.DataMember( Order = 1 )]
        public string RuntimeDisplayString { get; set; }

        public string GetDisplayString( BPMConnection cn )
		{
			string strRet = this.DisplayString;
            // Only Uknown-type recipients given by a flow variable whose type is not DynaCode
            // trigger a user lookup; if TryGetUser finds no one, DisplayString is kept.
            if (this.ParticipantType == BPM.ParticipantType.Uknown && this.SpecifiedType == BPM.ParticipantSpecifiedType.FlowVar)
			{
                VariableType varType = CommonFunc.GetVarTypeExt(this.SParam1);
				if( varType != VariableType.DynaCode )
				{
                    User user = User.TryGetUser(cn, this.SParam1);
                    if(user!=null)
                        strRet = user.FriendlyName;
				}
			}
			return strRet;
		}
	}
}
