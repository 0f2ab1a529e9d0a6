using System.Data.SqlClient;
using System.Xml;

namespace GalveTix.DrabeTo
{
	/// <summary>
	/// One step of the update: a SQL element of the update steps file, run as a FileStep.
	/// </summary>
	public class UpdateStep
	{
		private FileStep m_FileStep;

		public bool LoadUpdateStep(XmlNode p_XmlNode)
		{
			m_FileStep = new FileStep(p_XmlNode);
			return true;
		}

		public int StepNumber
		{
			get { return m_FileStep.StepNumber; }
		}

		public string StepName
		{
			get { return m_FileStep.FileName; }
		}

		public bool Execute(SqlConnection p_SqlConnection)
		{
			return m_FileStep.Execute(p_SqlConnection);
		}
	}
}
