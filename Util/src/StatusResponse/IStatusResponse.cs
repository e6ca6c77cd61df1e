/*
 * Outcome contracts with Success and Message; the generic one adds Result but does not inherit the
 * other.
 */
namespace Util.StatusResponse
{
	public interface IStatusResponse
	{
		bool Success { get; set; }

		string Message { get; set; }
	}

	public interface IStatusResponse<T>
	{
		T Result { get; set; }

		bool Success { get; set; }

		string Message { get; set; }
	}
}
