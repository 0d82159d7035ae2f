using com.dalvalin.space;

public class ConnectionIssuePopup : GenericPopup
{
    private void Update()
    {
        // dismiss this popup if the network connection is back
        if (WebServiceManager.CheckConnectionAvailable() == true)
        {
            // Polled each frame; the handled flag is reset before this popup dismisses itself.
            WebServiceManager.ResetConnectionHandled();
            PopupManager.Instance.DismissPopup(this);
        }
    }
}
