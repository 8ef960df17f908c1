#if UNITY_EDITOR && UNITY_IOS
    using UnityEngine;
    using UnityEditor;
    using UnityEditor.Callbacks;
    using UnityEditor.iOS.Xcode;
#endif

public class MyBuildPostprocessor
{
}
