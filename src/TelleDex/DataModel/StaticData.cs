using System;
using HotMMO.Model;

namespace TelleDex.DataModel {
	//preloaded data on device, for offline simplicity
	public partial class StaticData {
		

		public StaticData() {
		}

		/// <summary>
		/// Fixed baseline stamp; any newer list stamp means an update exists.
		/// </summary>
		public static DateTime DefaultInstrumentListStamp() {
			return new DateTime(2015,9,1);
		}


	}

}
