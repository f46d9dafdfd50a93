// Stand-in for the Android bridge, reached only on Android: the store plugin's Java object.
using UnityEngine;

public class AndroidHelper
{
    public static AndroidJavaObject getIapManagerAndroidObject() { return new AndroidJavaObject("com.iap.IapManager"); }
}
