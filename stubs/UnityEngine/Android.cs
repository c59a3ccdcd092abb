// Stand-in for the phone behind Unity's Android Java bridge (AndroidJavaClass/AndroidJavaObject):
// the current activity, its package manager's installed packages (set by the host), Intent with
// its constants and calls, the chooser, and startActivity, which reports the intent and takes the
// application's focus away, as leaving for the other app does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>Host side: the packages installed on the phone.</summary>
        public static List<string> installedPackages = new List<string>();

        protected readonly string className;
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        readonly List<object> items = new List<object>();

        /// <summary>
        /// This stub ignores the constructor arguments, whereas Unity passes them to the Java
        /// constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T Get<T>(string fieldName) => (T)fields[fieldName];
        public T GetStatic<T>(string fieldName) => (T)Static(fieldName);
        public T Call<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);
        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);

        object Static(string name)
        {
            switch (className + "." + name)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity");
                case "android.content.Intent.ACTION_SEND": return "android.intent.action.SEND";
                case "android.content.Intent.EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
                case "android.content.Intent.EXTRA_TEXT": return "android.intent.extra.TEXT";
            }
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + name);
        }

        object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                case "getInstalledPackages":
                    var list = new AndroidJavaObject("java.util.List");
                    foreach (var p in installedPackages)
                    {
                        var info = new AndroidJavaObject("android.content.pm.PackageInfo");
                        info.fields["packageName"] = p;
                        list.items.Add(info);
                    }
                    return list;
                case "size": return items.Count;
                case "get": return items[(int)args[0]];
                case "setAction": fields["action"] = args[0]; return this;
                case "setType": fields["type"] = args[0]; return this;
                case "setPackage": fields["package"] = args[0]; return this;
                case "putExtra": fields["extra " + args[0]] = args[1]; return this;
                case "createChooser":
                    var chooser = new AndroidJavaObject("android.content.Intent");
                    chooser.fields["action"] = "android.intent.action.CHOOSER";
                    chooser.fields["extra android.intent.extra.INTENT"] = args[0];
                    chooser.fields["extra android.intent.extra.TITLE"] = args[1];
                    return chooser;
                case "startActivity":
                    var chosen = (AndroidJavaObject)args[0];
                    Engine.Report("[phone] startActivity " + chosen.Describe());
                    // The other app comes to the front.
                    Engine.Focus(false);
                    return null;
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
        }

        string Describe() => "Intent(" + string.Join(", ", fields.Select(f =>
            f.Key + "=" + (f.Value is AndroidJavaObject o ? o.Describe() : "\"" + f.Value + "\""))) + ")";
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";
    }
}
