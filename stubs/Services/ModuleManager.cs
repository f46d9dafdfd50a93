// Stand-in for the module entry of the host app: entering a module is logged.
using UnityEngine;

public class ModuleManager
{
    public static readonly ModuleManager Instance = new ModuleManager();

    public void EnterModule(string moduleName, bool showAds) { Debug.Log("ModuleManager.EnterModule " + moduleName + " ads:" + showAds); }
}
