/*
 * Turns a list of task recipients into display text, joining each recipient's GetDisplayString
 * with semicolons.
 */
using System.Collections;

namespace BPM.Client
{
	/// <summary>
    /// 任务接收者的集合
	/// </summary>
	public class ParticipantCollection : BPMList<Participant>, IPackableCollection
	{
		public string ToString(BPMConnection cn)
		{
			string strRet = null;
			IEnumerator enumerator = this.GetEnumerator();
			while(enumerator.MoveNext())
			{
				Participant participant = ( Participant )enumerator.Current;
				string strItem = participant.GetDisplayString(cn);
				// The first item starts the text and later ones are appended after a semicolon,
				// e.g. A and B give A;B; an empty list gives the empty string.
				if( strRet == null )
					strRet = strItem;
				else
					strRet = strRet + ";" + strItem;
			}
            if (strRet == null)
                strRet = string.Empty;
			return strRet;
		}

		/// <summary>
		/// 将参与者转换为字符串格式，如果代表委托人则返回 “委托人”
		/// </summary>
		/// <param name="cn"></param>
		/// <returns></returns>
		public string ToStringTaskRule( BPMConnection cn )
		{
			// An empty list returns the localised TaskRule.Delegator string.
			if(this.Count == 0)
			{
				BPM.Resources.UIStrings uis = new BPM.Resources.UIStrings();
				return uis["TaskRule.Delegator"];
			}
			else
			{
				return this.ToString(cn);
			}
		}

		#region IPackableCollection 成员

		public virtual IPackableItem GetNewItem()
		{
			return new Participant();
		}
		public void InterAdd(IPackableItem value)
		{
			this.Add(value as Participant);
		}

		#endregion
	}
}
