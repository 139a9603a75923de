/*
 * A plain error record with a title and a message; Create fills both and leaves ErrorCode at 0.
 */
namespace BRITENEX.App.UserDataSource
{
	public class UserDataError
	{
		public string Title, Message;
		public int ErrorCode;

		public UserDataError() { }

		public static UserDataError Create(string title, string message)
		{
			return new UserDataError { Title = title, Message = message };
		}
	}
}
