using UnityEngine;
using System.Runtime.InteropServices;

namespace FLU {
  public static class Platform {

#if UNITY_ANDROID
    static AndroidJavaObject androidBinding;

    static Platform() {
      AndroidJNI.AttachCurrentThread();
      androidBinding = new AndroidJavaObject("com.brinerex.FLU.FLUBinding");
    }
#else
    #region Native Declarations
    #if UNITY_IPHONE
    [DllImport ("__Internal")]
    private static extern string _getAppID();
    #endif

    #if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
    [DllImport ("FLU")]
    private static extern string _getAppID();
    #endif
    
    #if UNITY_IPHONE
    [DllImport ("__Internal")]
    private static extern string _getAppVersion();
    #endif

    #if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
    [DllImport ("FLU")]
    private static extern string _getAppVersion();
    #endif
    
    #if UNITY_IPHONE
    [DllImport ("__Internal")]
    private static extern string _getLanguage();
    #endif
    
    #if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
    [DllImport ("FLU")]
    private static extern string _getLanguage();
    #endif
    
    #if UNITY_IPHONE
    [DllImport ("__Internal")]
    private static extern string _getCountry();
    #endif
    
    #if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
    [DllImport ("FLU")]
    private static extern string _getCountry();
    #endif
    #endregion
#endif

    public static string getAppID() {
      #if UNITY_EDITOR
      return "Unknown AppID";
      #elif UNITY_ANDROID
      return androidBinding.Call<string>("getAppID");
      #else
      return _getAppID();
      #endif
    }
    
    public static string getAppVersion() {
      #if UNITY_EDITOR
      return "Unknown AppVersion";
      #elif UNITY_ANDROID
      return androidBinding.Call<string>("getAppVersion");
      #else
      return _getAppVersion();
      #endif
    }
    
    public static string getLanguage() {
      #if UNITY_EDITOR
      return "Unknown Lanugage";
      #elif UNITY_ANDROID
      return androidBinding.Call<string>("getLanguage");      
      #else
      return _getLanguage();
      #endif
    }
    
    public static string getCountry() {
      #if UNITY_EDITOR
      return "Unknown Country";
      #elif UNITY_ANDROID
      return androidBinding.Call<string>("getCountry");      
      #else
      return _getCountry();
      #endif
    }
  }
}
