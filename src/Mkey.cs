/*
 * Defines a key that pairs an Mbox with an integer uid; two keys are equal when both parts match.
 */
using System;

namespace zalrador
{
	public class Mkey:IEquatable<Mkey>
	{

		public int uid;
		public Mbox mb;

		public Mkey(Mbox xmb,int xuid)
		{
			uid = xuid;
			mb = xmb;
		}

		
		/// <summary>
		/// Hashes on uid alone, so keys with the same uid but a different mb share a bucket while
		/// staying unequal.
		/// </summary>
		public override int GetHashCode()
		{
			return uid;
		}
		

		public override bool Equals(object obj)
		{
			return Equals(obj as Mkey);
		}

		public bool Equals(Mkey obj)
		{
			if (obj == null)
				return false;
			else if ((obj.uid == uid) && (obj.mb == mb))
				return true;
			else return false;
		}
	}
}
