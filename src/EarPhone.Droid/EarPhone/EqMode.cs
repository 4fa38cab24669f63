/*
 * Holds one EQ preset: the id sent to the device, a display name and type, and its nodes, which
 * DeviceController reads by position.
 */
using System.Collections.Generic;

namespace EarPhone
{
	public class EqMode
	{
		public int id;
		public float MasterGain { get; set; }
		public string Name { get; private set; }
		public EqType Type { get; private set; }
		public List<Node> listNodes = new List<Node>();
		public float[] TestResults = new float[5];
		public bool HasRefreshTestResults = false;

		public EqMode(int id, string name, EqType eqType)
		{
			this.id = id;
			this.Name = name;
			this.Type = eqType;
		}
	}
}
