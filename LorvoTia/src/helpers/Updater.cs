/*
 * Checks an update server for a newer build at most once per process and, on request, downloads it
 * to the temp folder and starts it. IsUpdateAvailableCheckAsync must run first: it fills
 * CurrentUpdate from the server's JSON, and StartDownload reads its Uri. The download runs through
 * a WebClient created per download, whose progress and completion are passed on through
 * ProgressChanged and DownloadComplete. ExecuteUpdate then launches the file with
 * "/NoCheckForUpdate".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;

namespace LorvoTia.helpers
{
  class Updater
  {
    #region Singleton
    private static readonly Lazy<Updater> instance = new Lazy<Updater>(() => new Updater());

    public static Updater Instance => instance.Value;
    #endregion
    public event DownloadProgressChangedEventHandler ProgressChanged;
    public event AsyncCompletedEventHandler DownloadComplete;

    /// <summary>
    /// GetTempPath ends in a separator, so plain concatenation works; the name uses the running
    /// version, e.g. PatchID "P" and version "1.2" give "P1.2.exe" in the temp folder.
    /// </summary>
    private static string DownloadPath => Path.GetTempPath() + AppSettings.PatchID + Globals.MainExeVersion + ".exe";
    
    private WebClient _downloadClient;

    class UpdateServerResponse
    {
      public string Version { get; set; }
      public string Uri { get; set; }
    }

    UpdateServerResponse CurrentUpdate = null;
    bool UpdateAvailable { get; set; }
    bool CheckedForUpdate { get; set; }

    private Updater()
    {
    }

    public bool ExecuteUpdate()
    {
      if (File.Exists(DownloadPath))
      {
        Process.Start(DownloadPath, "/NoCheckForUpdate");
        return true;
      }
      return false;
    }


    private void InitWebClient()
    {
      _downloadClient = new WebClient();

      _downloadClient.DownloadProgressChanged += (me, e) =>
      {
        ProgressChanged?.Invoke(this, e);
      };
      _downloadClient.DownloadFileCompleted += DownloadCompleted;
    }

    private void DeInitWebClient()
    {
      _downloadClient?.Dispose();
      _downloadClient = null;
    }

    private string BuildRequestURL()
    {
      var checkURL = AppSettings.UpdateURL;
      if (string.IsNullOrEmpty(checkURL))
      {
        Logger.Instance.Error("No update url defined");
        return "";
      }

      // Example: UpdateURL "base" gives "base?program=P&program_version=1.2"; "base?k=1" already
      // has a query, so it becomes "base?k=1&program=P&program_version=1.2".
      var template = "{0}?program={1}&program_version={2}";
      if (checkURL.Contains("?"))
        template = template.Replace("?", "&");

      var requestUrl = string.Format(template, checkURL, AppSettings.PatchID, Globals.MainExeVersion);

      Logger.Instance.Info("Check for update: " + requestUrl);
      return requestUrl;
    }

    public bool IsUpdateAvailable => CurrentUpdate != null;

    public async Task<bool> IsUpdateAvailableCheckAsync()
    {
      if (!CheckedForUpdate)
      {        
        Logger.Instance.Trace("Check for update online");
        // The flag is set before the request, so a failed request is not retried; later calls just
        // return the cached result.
        CheckedForUpdate = true;
        var requestUrl = BuildRequestURL();

        if (!string.IsNullOrEmpty(requestUrl))
        {
          var request = WebRequest.Create(requestUrl);
          try
          {
            using (var webResponse = await request.GetResponseAsync())
            {
              using (Stream stream = webResponse.GetResponseStream())
              {
                using (StreamReader reader = new StreamReader(stream))
                {
                  try
                  {
                    // A body that fails to parse is logged and leaves CurrentUpdate null, so no
                    // update is reported.
                    CurrentUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateServerResponse>(reader.ReadToEnd());
                  }
                  catch(Exception _e)
                  {
                    Logger.Instance.Exception(_e, "Updater", showMessageBox: false, showBackup: false);
                    CurrentUpdate = null;
                  }
                }
              }
            }
          }
          catch (WebException  webEx)
          {
            // Only WebException is caught here; a network failure is logged and CurrentUpdate
            // stays null.
            Logger.Instance.Exception(webEx, "Updater webEx", showMessageBox: false, showBackup: false);
          }
        }
      }
      return CurrentUpdate != null;
    }

    public Task StartDownload()
    {
      Logger.Instance.Info("Start update download");
      // (!null?.IsBusy) ?? true is true when there is no client or the client is idle; in either
      // case a fresh client is created.
      if ((!_downloadClient?.IsBusy) ?? true)
        InitWebClient();

      // CurrentUpdate must already be set by a successful check.
      return _downloadClient?.DownloadFileTaskAsync(new Uri(CurrentUpdate.Uri), DownloadPath);
    }

    public void CancelDownload()
    {
      if (_downloadClient?.IsBusy ?? false)
      {
        Logger.Instance.Info("Update download canceled");
        _downloadClient.CancelAsync();
        // The cancelled client is disposed and cleared, so the next StartDownload creates a new
        // one.
        DeInitWebClient();
      }
    }

    private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // Subscribers run before the client is released; the MainWindow handler starts the installer
      // and shuts the app down.
      DownloadComplete?.Invoke(sender, e);
      DeInitWebClient();
    }
  }
}
