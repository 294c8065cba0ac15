/*
 * Base for components that keep a remote text file current. Awake parses a cached copy: the
 * persistent file if its MD5 matches the stored one, else a bundled resource. Later, a resume, a
 * new A/B tag or a settings change may download a fresh copy from an S3 path built from build
 * constants and the tag. A download is forced when the version listed under FileVersions in
 * FetchSettings differs from the one saved in PlayerPrefs; otherwise it needs more than 900
 * elapsed on UtilScript.CurrentUnixTime since the last success. A timeout coroutine and the
 * request coroutine share didTimeOut, didSucceed and downloadingVersion, so whichever ends first
 * decides whether the response is used.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
public abstract class FetchService : MonoBehaviour
{
    /// <summary>
    /// Compared with the gap between UtilScript.CurrentUnixTime and the stored last-success time;
    /// at 900 or less, an unforced, non-bootup check downloads nothing.
    /// </summary>
    const float MinTimeBetweenDownloads = 900f;
    public const string VersionsJSONObject = "FileVersions";

	public float timeOut = 15f;

    /// <summary>
    /// Set by TimeOut when no response arrived in time, so WaitForRequest drops the late response;
    /// reset at the start of each download.
    /// </summary>
    bool didTimeOut = false;
    /// <summary>
    /// Version being fetched right now, so CachedVersionStatus ignores that version instead of
    /// starting it again; cleared on a response or a timeout.
    /// </summary>
    int? downloadingVersion = null;

    /// <summary>
    /// Starts true so the first A/B tag event can start a download; false while a request is in
    /// flight.
    /// </summary>
    bool didSucceed = true;

    protected abstract string BaseKeyString();
    protected abstract void Parse(string contents);
    protected abstract string RemoteFile();

    /// <summary>
    /// Uses the A/B tag folder when a tag exists and the default is not forced, else the folder
    /// named default; usedDefault tells the caller whether a retry on the default folder makes
    /// sense.
    /// </summary>
    protected string GetURL(bool forceDefault, out bool usedDefault)
    {
        var abTag = FLIPUnityBinding.GetABTag();
        var tag = "default";
        usedDefault = true;
        if (!forceDefault && !string.IsNullOrEmpty(abTag))
        {
            tag = abTag;
            usedDefault = false;
        }
        return "https://s3.amazonaws.com/" + GameConstants.bucketFolder + "/" + GameConstants.app_platform + "/" + GameConstants.versionNumber + "/" + tag + "/" + RemoteFile();
    }

    protected virtual string ResourcesPath()
    {
        return null;
    }

    protected virtual string LocalCacheFile()
    {
        return null;
    }

    protected virtual bool DisableDownload()
    {
        return false;
    }

    protected virtual bool DisableVersioning()
    {
        return false;
    }

    /// <summary>
    /// Persistent cache first, since it holds the last verified download; a missing or mismatched
    /// file falls through to the bundled resource, and null means Awake parses nothing.
    /// </summary>
    protected virtual string ReadCachedContents(){
        if (LocalCacheFile() != null)
        {
            var fromDisk = ReadFromDisk();
            if (fromDisk != null)
            {
                return fromDisk;
            }
        }

        if (ResourcesPath() != null)
        {
            var file = Resources.Load(ResourcesPath(), typeof(TextAsset)) as TextAsset;
            if (file != null)
            {
                return file.text;
            }
        }

        return null;
    }

    #region PlayerPrefs Keys
    /// <summary>
    /// Keys combine BaseKeyString with a fixed word, so each subclass needs a distinct one; for
    /// FetchSettings they are FetchSettingsLastDownload, FileVersionsFetchSettings and
    /// FetchSettingsSignature.
    /// </summary>
    string LastSuccessfulDownloadKey()
    {
        return BaseKeyString() + "LastDownload";
    }

    string LastVersionDownloadKey()
    {
        return VersionsJSONObject + BaseKeyString();
    }

    string LastVersionSignatureKey()
    {
        return BaseKeyString() + "Signature";
    }
    #endregion

    /// <summary>
    /// Hex MD5 of the UTF-8 text: 16 hash bytes give 32 lowercase characters. Stored after each
    /// download and recomputed in ReadFromDisk, which rejects a cache file that no longer matches.
    /// </summary>
    public string trustworthySig(string input)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        var bytes = new UTF8Encoding().GetBytes(input);
        bytes = md5.ComputeHash(bytes);
        StringBuilder sb = new StringBuilder();
        foreach (byte b in bytes)
        {
            sb.Append(b.ToString("x2").ToLower());
        }
        return sb.ToString();
    }

    #region Behaviors
    protected virtual void Awake()
    {
        // Runs before Start, so the cached content is parsed before any download can begin.
        var saved = ReadCachedContents();
        if (saved != null)
        {
            Parse(saved);
        }
    }

    protected virtual void Start()
    {
        NativeEventDispatcher.NewABTag += ABTagUpdated;
        FetchSettings.SettingsChangedEvent += SettingsChanged;
    }

    protected virtual void OnDestroy()
    {
        NativeEventDispatcher.NewABTag -= ABTagUpdated;
		FetchSettings.SettingsChangedEvent -= SettingsChanged;
    }

    protected virtual void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            StartDownloadIfNeeded(false);
        }
    }

    enum CacheStatus
    {
        Valid, Invalid, Ignored
    }

    #endregion

    void ABTagUpdated()
    {
		// Only when no request is in flight; fullBootup forces a download regardless of the time
		// since the last one.
		if( didSucceed || didTimeOut )
		{
			StartDownloadIfNeeded( true );
		}
    }

    void SettingsChanged()
    {
        // FetchSettings.Parse raises this event, so the settings instance skips itself; otherwise
        // each settings parse would re-check its own download.
        if (this != FetchSettings.GetInstance) StartDownloadIfNeeded(false);
    }

    #region Download Checking
    float LastDownloadTime(){
        return PlayerPrefs.GetFloat(LastSuccessfulDownloadKey(), 0f);
    }

    /// <summary>
    /// Example: settings hold FileVersions.X = 3. A stored version of 3 gives Valid and no
    /// download; a stored 2 gives Invalid and a forced download; a missing setting reads as -1 and
    /// gives Ignored, leaving the choice to the timer. While version 3 is downloading it is also
    /// Ignored.
    /// </summary>
    CacheStatus CachedVersionStatus()
    {
        if (DisableVersioning())
        {
            return CacheStatus.Ignored;
        }

        int fileVersion = FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString());
        int lastVersion = PlayerPrefs.GetInt(LastVersionDownloadKey(), -1);
        if (fileVersion < 0)
        {
            return CacheStatus.Ignored;
        }
        if (downloadingVersion.HasValue && downloadingVersion.Value == fileVersion)
        {
            return CacheStatus.Ignored;
        }
        return lastVersion == fileVersion ? CacheStatus.Valid : CacheStatus.Invalid;
    }

    void StartDownloadIfNeeded(bool fullBootup)
    {
        if (DisableDownload())
        {
            return;
        }

        var status = CachedVersionStatus();
        bool forceDownload = false;
        switch (status)
        {
            case CacheStatus.Valid:
                return;
            case CacheStatus.Invalid:
                forceDownload = true;
                break;
            default:
                break;
        }

        var lastDownload = LastDownloadTime();
        var curTime = UtilScript.CurrentUnixTime();

        // Example: last success at 1000 and now 2000 give a gap of 1000, which exceeds 900, so it
        // downloads; lastDownload of 0 means no download has ever succeeded.
        if (
            forceDownload ||
            fullBootup ||
            lastDownload == 0 ||
            Mathf.Abs(curTime - lastDownload) > MinTimeBetweenDownloads)
        {
            DownloadLatest();
        }
    }
    #endregion

    void DownloadLatest(bool forceDefault = false)
    {
        didTimeOut = false;
        didSucceed = false;
        try
        {
            // Stops any earlier timeout and request coroutines, so an old timer cannot mark this
            // new request as timed out.
            StopAllCoroutines();
            downloadingVersion = FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString());
            bool usedDefault;
            var url = GetURL(forceDefault, out usedDefault);

            UtilScript.Log ("Fetching from: " + url);
			StartCoroutine(TimeOut(timeOut));

            WWW www = new WWW (url);
            // Only a tagged URL retries on failure, and it retries with the default folder, so a
            // chain of failures makes at most one retry.
            StartCoroutine(WaitForRequest(www, !usedDefault));
        }
        catch {}
    }

	IEnumerator TimeOut(float timeout)
	{	
		// Deadline measured in real time since startup and checked after each half-second wait.
		var waitTime = Time.realtimeSinceStartup + timeout;
		
		while( Time.realtimeSinceStartup < waitTime ) 
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		if( !didSucceed )
		{
            downloadingVersion = null;
			didTimeOut = true;
		}
	}
	
    IEnumerator WaitForRequest(WWW www, bool tryDefaultOnFailure) {
        yield return www;
        // A response that arrives after the timeout is discarded without touching the cache.
        if (!didTimeOut)
        {
            downloadingVersion = null;
            didSucceed = true;
            // A body containing <Error><Code> counts as a failure, since S3 can answer with an XML
            // error document.
            if (www.error == null && www.text != null && www.text != null && !www.text.Contains("<Error><Code>"))
            {
                Parse(www.text);
                WriteToDisk(www.text);
                PlayerPrefs.SetString(LastVersionSignatureKey(), trustworthySig(www.text));
                // The version is re-read from settings at this point; together with the signature
                // and the time it makes later checks treat this copy as current.
                PlayerPrefs.SetInt(LastVersionDownloadKey(), FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString()));
                PlayerPrefs.SetFloat(LastSuccessfulDownloadKey(), UtilScript.CurrentUnixTime());
            }
            else
            {
                UtilScript.LogError(this.name + ": Error downloading: WWW Error: " + www.error);
                if (tryDefaultOnFailure)
                {
                    DownloadLatest(true);
                }
            }
        }
        www.Dispose();
    }

    #region File I/O
    string PersistantFilePath(){
        return Application.persistentDataPath + "/" + LocalCacheFile();
    }

    void WriteToDisk(string contents){
        if (LocalCacheFile() == null)
        {
            return;
        }
        var name = PersistantFilePath();
        try
        {
            StreamWriter fil = File.CreateText(name);
            fil.Write(contents);
            fil.Close();
        }
        catch
        {
            UtilScript.Log("Failed to write to path! (" + name + ")");
        }
    }

    string ReadFromDisk()
    {
        if (LocalCacheFile() == null)
        {
            return null;
        }
        var name = PersistantFilePath();
        try
        {
            // Any read error returns null, as does a file whose hash differs from the stored
            // signature.
            var reader = File.OpenText(name);
            var ret = reader.ReadToEnd();
            reader.Close();
            var expectedSig = PlayerPrefs.GetString(LastVersionSignatureKey(), string.Empty);
            if(expectedSig != trustworthySig(ret))
            {
                UtilScript.Log("Cached has been tampered with or never properly established! (" + name + ")");
                return null;
            }
            return ret;
        }
        catch
        {
            UtilScript.Log("Failed to open cached file! (" + name + ")");
            return null;
        }
    }
    #endregion
}
