using System;
using BRITENEX.DataModel;

namespace BRITENEX.App.UserDataSource
{
    /// <summary>
    /// Sends room invitations to friends, reports the ones addressed to the user and answers them.
    /// </summary>
    public interface IInvitationDataSource
    {
        void Invitefriends(Invitation invitation);

        void CheckForInvite(Action<Invitation> callBack);

        void AcceptInvitation(Invitation invitation);

        void DeclineInvitation(Invitation invitation);
    }
}
