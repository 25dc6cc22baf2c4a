/*
 * Action request aimed at the listed server IDs.
 */
namespace QuaveVik.Requests
{
	public class MassExecuteAction : ExecuteAction
	{
		public IEnumerable<Guid> ServerIds { get; set; }
	}
}
