/*
 * Base of every settings asset TrailsSettings hands out. Each asset fills its missing references
 * from the asset bundles when bundles are in use (LinkReferences), and checks them once the
 * settings are set up and after every load (CheckReferences).
 */
using System.Collections;
using UnityEngine;

public abstract class TrailsSettingsBase : ScriptableObject
{
    protected abstract void ValidateReferences();

    protected abstract IEnumerator LinkReferencesFromAssetBundles();

    public IEnumerator LinkReferences()
    {
        // Without bundles every reference is already set in the asset itself.
        if(LoadingController.isUsingAssetBundles)
        {
            yield return LinkReferencesFromAssetBundles();
        }
    }

    public void CheckReferences()
    {
        ValidateReferences();
    }
}
