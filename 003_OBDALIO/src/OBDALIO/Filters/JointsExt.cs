/*
 * Describes a skeleton as a child-to-parent map over the Joints enum, and lets callers ask for a
 * joint's parent, whether it has one, and a fixed root.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBDALIO.Filters
{
	public static class JointsExt
	{
		/// <summary>
		/// Every declared Joints value, built once when the class is first used.
		/// </summary>
		public readonly static Joints[] AllJoints = System.Enum.GetValues(typeof(Joints)).Cast<Joints>().ToArray();

		public const Joints NoParent = (Joints)(-1);		//joint has no parent
		/// <summary>
		/// Upper-body joints chain up to MidHip, while each leg chains downward from hip to knee to
		/// ankle, so MidHip and both ankles have no parent.
		/// </summary>
		static Dictionary<Joints, Joints> _parents = 
			new Dictionary<Joints, Joints>() {
				{Joints.Nose , Joints.Neck},
				{Joints.Neck, Joints.MidHip},
				{Joints.RShoulder, Joints.Neck},
				{Joints.RElbow , Joints.RShoulder},
				{Joints.RWrist , Joints.RElbow},
				{Joints.LShoulder, Joints.Neck},
				{Joints.LElbow, Joints.LShoulder},
				{Joints.LWrist, Joints.LElbow},
				{Joints.MidHip, NoParent},
				{Joints.RHip, Joints.RKnee},
				{Joints.RKnee, Joints.RAnkle},
				{Joints.RAnkle, NoParent},
				{Joints.LHip , Joints.LKnee},
				{Joints.LKnee , Joints.LAnkle},
				{Joints.LAnkle, NoParent },
				{Joints.REye , Joints.Neck},
				{Joints.LEye , Joints.Neck},
				{Joints.REar , Joints.Neck},
				{Joints.LEar, Joints.Neck},
				{Joints.LBigToe, Joints.LAnkle},
				{Joints.LSmallToe, Joints.LAnkle},
				{Joints.LHeel, Joints.LAnkle},
				{Joints.RBigToe, Joints.RAnkle},
				{Joints.RSmallToe, Joints.RAnkle},
				{Joints.RHeel, Joints.RAnkle},
												   };

		public static Joints Parent(this Joints joint)
		{
			// Joints missing from the map also report NoParent.
			return _parents.TryGetValue(joint, out Joints value) ? value : NoParent;
		}

		public static bool HasParent(this Joints joint) { return joint.Parent() != NoParent; }

		public static Joints Root(this Joints joint)
		{
			// Returns MidHip for any joint without walking the parent chain.
			return Joints.MidHip;
		}
	}
}
