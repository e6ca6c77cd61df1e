/*
 * Result carriers that pair a success flag with a message. The generic form adds a Result value.
 * All values come from the constructor and stay settable afterwards.
 */
namespace Util.StatusResponse
{
	public class StatusResponse : IStatusResponse
	{
		public StatusResponse(bool success, string message)
		{
			Success = success;
			Message = message;
		}

		public bool Success { get; set; }

		public string Message { get; set; }
	}

	public class StatusResponse<T> : IStatusResponse<T>
	{
		public StatusResponse(T result, bool success, string message)
		{
			Result = result;
			Success = success;
			Message = message;
		}

		public T Result { get; set; }

		public bool Success { get; set; }

		public string Message { get; set; }
	}
}
