using System;
using System.Collections;
using BRITENEX.DataModel;

namespace BRITENEX.App.UserDataSource
{
    /// <summary>
    /// A way of signing the user in. Authenticate and Refresh are coroutines run by the caller; they
    /// report the signed-in user or an error through the callbacks.
    /// </summary>
    public interface IUserDataSource
    {
        IEnumerator Authenticate(Action<User> successCallback, Action<UserDataError> errorCallback);

        IEnumerator Refresh(Action<User> successCallback, Action<UserDataError> errorCallback);

        void LogOut();

        void Cancel();
    }
}
