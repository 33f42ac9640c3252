/*
 * Hooks data extraction into the host's load cycle. Initialize creates the data-link adapter
 * provider, obtains the notification manager and registers the provider with DataAdapterManager,
 * and Terminate unregisters that same provider instance.
 */
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DataExtraction
{
  public class DxExtensionApplication : Runtime.IExtensionApplication
  {
    protected DxDataLinkAdapterProvider m_provider;
    internal DxNotificationManager m_notification;

    #region IExtensionApplication Members

    void IExtensionApplication.Initialize()
    {
      // Existing instances are reused instead of being created again on a repeated Initialize.
      if (m_provider == null)
      {
        m_provider = new DxDataLinkAdapterProvider();
      }
      if (m_notification == null)
      {
        // make sure we have a notification manager running.
        m_notification = DxNotificationManager.GetNotificationManager();
      }

      DatabaseServices.DataAdapterManager.RegisterAdapterProvider(m_provider);
    }

    /// <summary>
    /// Relies on m_provider having been set by Initialize, and passes that same object so the
    /// manager can match the earlier registration.
    /// </summary>
    void IExtensionApplication.Terminate()
    {
      DatabaseServices.DataAdapterManager.UnregisterAdapterProvider(m_provider);
    }

    #endregion
  }
}
