/*
 * Holds the Latin and Japanese TextMeshPro font assets and the material variants used to draw
 * them, and fills any that are unassigned by loading them from the "fonts" asset bundle.
 * LinkReferencesFromAssetBundles runs each load as a LoadingController coroutine and waits for it
 * to finish before starting the next, so the loads happen one at a time in a fixed order. Once
 * every load is done, it sets all seven materials to the TextMeshPro distance field shader.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Trails/FontSettings")]
public class FontSettings : TrailsSettingsBase
{
  [Header("Fonts")]
  public TMP_FontAsset latinFontAsset;
  public TMP_FontAsset japaneseFontAsset;

  public Material latinFontMaterialNormal;
  public Material latinFontMaterialOutlined;
  public Material latinFontMaterialTitle;
  public Material latinFontMaterialCountdown;

  public Material japaneseFontMaterialNormal;
  public Material japaneseFontMaterialOutlined;
  public Material japaneseFontMaterialTitle;

  protected override void ValidateReferences()
  {
    
  }


  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    Debug.Log("Linking asset references for FontSettings");

    // Unity's overloaded bool check treats a destroyed object like null, so a reference lost at
    // runtime also counts as missing here. If either the font asset or its normal material is
    // missing, both are replaced, and the normal material becomes the loaded asset's own material.
    if(!latinFontAsset || !latinFontMaterialNormal)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "BebasNeue.asset", (TMP_FontAsset result) =>
      {
        latinFontAsset = result;
        latinFontMaterialNormal = latinFontAsset.material;
      }, true));
    }

    if(!japaneseFontAsset || !japaneseFontMaterialNormal)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "LightNovelPOP.asset", (TMP_FontAsset result) =>
      {
        japaneseFontAsset = result;
        japaneseFontMaterialNormal = japaneseFontAsset.material;
      }, true));
    }

    if(!latinFontMaterialOutlined)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "BebasNeue_Outlined", (Material result) =>
      {
        latinFontMaterialOutlined = result;
      }, false));
    }

    if(!latinFontMaterialTitle)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "BebasNeue_Title", (Material result) =>
      {
        latinFontMaterialTitle = result;
      }, false));
    }

    if(!latinFontMaterialCountdown)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "BebasNeue_Countdown", (Material result) =>
      {
        latinFontMaterialCountdown = result;
      }, false));
    }

    if(!japaneseFontMaterialOutlined)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "LightNovelPOP_Outlined", (Material result) =>
      {
        japaneseFontMaterialOutlined = result;
      }, false));
    }

    if(!japaneseFontMaterialTitle)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("fonts", "LightNovelPOP_Title", (Material result) =>
      {
        japaneseFontMaterialTitle = result;
      }, false));
    }

    // This step runs only after all the loads above have finished, because each material field
    // must be filled before its shader can be set. Shader.Find looks the shader up by name, and
    // the same instance is given to every material, replacing whatever shader the loaded material
    // had.
    Shader tmpShader = Shader.Find("TextMeshPro/Distance Field");
    
    latinFontMaterialNormal.shader = tmpShader;
    japaneseFontMaterialNormal.shader = tmpShader;

    latinFontMaterialOutlined.shader = tmpShader;
    latinFontMaterialTitle.shader = tmpShader;
    latinFontMaterialCountdown.shader = tmpShader;
    
    japaneseFontMaterialOutlined.shader = tmpShader;
    japaneseFontMaterialTitle.shader = tmpShader;
  }
}
