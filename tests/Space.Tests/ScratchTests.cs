using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class ScratchTests
    {
        [Fact]
        public void Scratch()
        {
            using (var host = new GameHost())
            {
                JobRooms.AddAssets();
                host.LoadToGame();
                var screen = JobRooms.Enter(host, 204);
                JobRooms.Furnish(host, ("sofa_01", 1002), ("chair_01", 1004), ("lamp_01", 1008));
                System.Console.WriteLine("==== furnished " + ChallengeManager.Instance.RoomData.IsFull + " cash " + UserManager.MyUserData.GetWalletValue(CurrencyCode.Cash));
                screen.OnSubmitButtonPressed();
                EngineLoop.RunFrames(2);
                var info = (ChallengeInfoPopup)PopupManager.Instance.CurrentPopup;
                System.Console.WriteLine("==== popup " + info + " " + info.footerButtonLabel.text);
                info.OnFooterButtonPressed();
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is SubmitPopup, "submit popup", 10);
                System.Console.WriteLine("==== submitted " + UserManager.ChallengeIsEntered(ChallengeManager.Instance.GetChallengeByID(204)) + " keys " + UserManager.MyUserData.Keys);
            }
        }
    }
}
