/*
 * Plain holder for a log entry's time, tag, type and header text, without any database attributes.
 */
using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {
	internal class DTOLogHeader
	{
		public DateTime Time { get; set;}
		public string Tag { get; set;}
		public ETypeLog Type { get; set;}
		public string TextHeader{ get; set;}
	}
}
