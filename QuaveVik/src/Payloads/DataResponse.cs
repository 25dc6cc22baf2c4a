namespace QuaveVik.Payloads
{
	/// <summary>
	/// Wraps a payload as its data field; the overall status is the response's.
	/// </summary>
	public class DataResponse<T>
	{
		public T Data { get; }

		public DataResponse(T data)
		{
			Data = data;
		}
	}
}
