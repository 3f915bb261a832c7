/*
 * Defines the load and destroy calls the sound manager makes on a sound set, and an ADX set that
 * registers a CRI cue sheet from SoundCri/<name>.acb and .awb. When that registration gives no
 * ACB, it retries with the install-assets path. LoadSoundSet returns true early when the same
 * named sheet is still loaded, which lets ResumeObject skip sets that SleepObject kept. OnDestroy
 * removes the sheet and clears its ACB, so a later load registers it again.
 */
using UnityEngine;

// SoundManagerが管理するSoundSet
abstract public class SoundSetForManager : SoundSet
{
    abstract public bool LoadSoundSet(string _name);
    abstract public void OnDestroy();
};

/// <summary>
/// サウンド(CRI ADX)
/// </summary>
public class SoundSetADX : SoundSetForManager
{
    CriAtomCueSheet m_cue_sheet;

    public override string GetSoundSetName() { return m_cue_sheet.name; }

    public override bool LoadSoundSet(string _name)
    {
        bool ret = false;

        if (m_cue_sheet != null && m_cue_sheet.acb != null && m_cue_sheet.name == _name)
        {
            return true;
        }

        string acbPath = string.Format ("SoundCri/{0}.acb", _name);
        string awbPath = string.Format ("SoundCri/{0}.awb", _name);

        if (CriAtomPlugin.isInitialized)
        {
            m_cue_sheet = CriAtom.AddCueSheet (_name, acbPath, awbPath);
            if (m_cue_sheet.acb == null)
            {
                // ファイル見つからなかったのでINSTALLも探す
                CriAtom.RemoveCueSheet (_name);
                acbPath = AssetLoaderPlugin.CreatePathAtInstallAssets (acbPath);
                awbPath = AssetLoaderPlugin.CreatePathAtInstallAssets (awbPath);
                m_cue_sheet = CriAtom.AddCueSheet (_name, acbPath, awbPath);
            }
        }

        if (m_cue_sheet != null && m_cue_sheet.acb != null)
        {
            Debug.Log("[Sound] Loaded Sound Set = " + _name);
            ret = true;
        }
        else
        {
            // Removes any cue-sheet entry left under this name by a failed registration.
            CriAtom.RemoveCueSheet(_name);
        }

        return ret;
    }

    public override void OnDestroy()
    {
        // ACBファイルの解放
        CriAtom.RemoveCueSheet(m_cue_sheet.name);
        if (m_cue_sheet.acb != null)
        {
            m_cue_sheet.acb = null;
        }
    }

    public string GetCueSheetName() {
        if (m_cue_sheet != null) {
            return m_cue_sheet.name;
        }
        return null;
    }
}
