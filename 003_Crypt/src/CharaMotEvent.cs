/*
 * Receives animation-event callbacks on a character and turns them into sounds, spawned effects,
 * weapon trails, weapon re-parenting and messages to other components. Handlers mostly look up
 * GameCharaLogic, BattleChara or other components on the same GameObject and skip their work when
 * a component is missing. Forwarded messages use SendMessage with DontRequireReceiver, so an
 * absent receiver is not an error. Sound handlers pin each played SE at the character's position.
 * The two trail handlers clone a scene template, may override its parameters from an EffectLocus
 * table entry, and give the trail to GameCharaLogic in slot 0 or 1.
 */
using System;
using UnityEngine;
    public class CharaMotEvent : MonoBehaviour
    {
        public enum FOOT_TYPE
        {
            LEFT,
            RIGHT
        }

        /// <summary>
        /// Most recent effect copy spawned by OnMotEventEffect; each spawn overwrites it, and
        /// nothing in this class clears it.
        /// </summary>
        private GameObject m_lastEffect;

        public GameObject LastEffect => m_lastEffect;
        /// <summary>
        /// Calls any CallHit method on this object's components; if none has one, nothing happens.
        /// </summary>
        public void OnMotEventHit()
        {
            gameObject.SendMessage("CallHit", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The foot effect always plays first. The SE then plays only when a sound set named
        /// SE_FIELD is loaded or CharaManager.IsEnableFootSE() is true. Otherwise the only fallback
        /// is id 90000, and only for a character whose sound set is CH_eb0010.
        /// </summary>
        public void OnMotEventFootSE(FOOT_TYPE _type)
        {
            CharaManager.PlayFootEffect(gameObject, _type);
            // Example: with no SE_FIELD set and foot SE enabled the id is 43500, and with SE_FIELD
            // loaded it becomes 20325; a matching ride entry replaces either.
            var seId = 43500;
            var soundSet = SoundManager.SearchSoundSet("SE_FIELD");
            if (soundSet != null)
            {
                seId = 20325;
            }

            if (soundSet != null || CharaManager.IsEnableFootSE())
            {
                // The ride entry is looked up by this GameObject's exact name, and its
                // FootSeNameId wins over the default chosen above.
                var rideData = GameDataManager.RideConfig.SearchRideData(base.gameObject.name);
                if (rideData != null)
                {
                    seId = (int)rideData.FootSeNameId;
                }

                var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, seId, 1f, 0f, 0f);
                if (soundData != null)
                {
                    soundData.SetPos(gameObject.transform.position);
                }
            }
            else
            {
                // Reached only when SE_FIELD is absent and foot SE is disabled; every other
                // character stays silent here.
                var charaLogic = gameObject.GetComponent<GameCharaLogic>();
                if (charaLogic != null && charaLogic.soundSet != null && charaLogic.soundSet.GetSoundSetName() == "CH_eb0010")
                {
                    var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, 90000, 1f, 0f, 0f);
                    if (soundData != null)
                    {
                        soundData.SetPos(gameObject.transform.position);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the given SE id and places it at the character's position at the moment of the
        /// event; a null result from Play is skipped.
        /// </summary>
        public void OnMotEventSE(int _seId)
        {
            var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, _seId, 1f, 0f, 0f);
            if (soundData != null)
            {
                soundData.SetPos(gameObject.transform.position);
            }
        }

        /// <summary>
        /// Spawns a copy of the effect prefab at the first active transform in this hierarchy, this
        /// one included, whose name equals the prefab's EffectAnimation.attachName. Otherwise it
        /// spawns at this transform. The copy is attached to this object and that point, receives
        /// AutoDelete, and becomes LastEffect.
        /// </summary>
        public void OnMotEventEffect(GameObject _effect)
        {
            var attachTrans = base.transform;
            var effectAnim = _effect.GetComponent<EffectAnimation>();
            // An attachName that matches nothing leaves attachTrans at this transform, so the
            // effect appears at the character's root.
            if (effectAnim && effectAnim.attachName != null)
            {
                var descendants = GetComponentsInChildren<Transform>();
                foreach (var descendant in descendants)
                {
                    if (descendant.name == effectAnim.attachName)
                    {
                        attachTrans = descendant;
                        break;
                    }
                }
            }

            // The copy starts in world space at the attach point's position and rotation.
            var effectObj = UnityEngine.Object.Instantiate(_effect, attachTrans.position, attachTrans.rotation) as GameObject;
            var effectCopyAnim = effectObj.GetComponent<EffectAnimation>();
            if (effectCopyAnim != null)
            {
                effectCopyAnim.AttachGameObject(base.gameObject, attachTrans.gameObject);
            }

            // AutoDelete is sent to the copy; a copy with no receiver for it simply stays.
            effectObj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
            m_lastEffect = effectObj;
        }

        /// <summary>
        /// Resolves the prefab by name from BattleManager first, then EffectManager; if neither has
        /// it, the event is ignored.
        /// </summary>
        public void OnMotEventEffectName(string _effectName)
        {
            var effect = BattleManager.GetEffectResource(_effectName);
            if (!effect)
            {
                effect = EffectManager.GetResource(_effectName);
                if (effect == null)
                {
                    return;
                }
            }

            OnMotEventEffect(effect);
        }

        /// <summary>
        /// Sends OnTreasureBoxOpen, with this object as argument, to the grandparent's components;
        /// without both a parent and a grandparent nothing is sent.
        /// </summary>
        public void OnMotEventTreasureBoxOpen()
        {
            if (base.gameObject.transform.parent && base.gameObject.transform.parent.parent)
            {
                base.gameObject.transform.parent.parent.SendMessage("OnTreasureBoxOpen", base.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Passes true to SetEnableMotionCancel on this object's own components.
        /// </summary>
        public void OnMotEventEnableMotionCancel()
        {
            SendMessage("SetEnableMotionCancel", true, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Builds a trail for the first weapon (wepObj), passing time to SetupLocus. It needs
        /// GameCharaLogic with a weapon, an active scene object named WeaponLoucusEffect, and a
        /// LocusLine on its copy; if any is missing, no trail is set up.
        /// </summary>
        public void OnMotEventLocusEffect(float time)
        {
            var weaponObj = base.gameObject;
            var charaLogic = weaponObj.GetComponent<GameCharaLogic>();
            if (charaLogic != null && charaLogic.wepObj != null)
            {
                weaponObj = charaLogic.wepObj;
                Transform locusTrans = null;
                // Only direct children of the weapon are searched for trc00; a deeper trc00 is not
                // found and the weapon root is used.
                foreach (Transform child in charaLogic.wepObj.transform)
                {
                    if (child.name == "trc00")
                    {
                        locusTrans = child;
                        break;
                    }
                }

                if (locusTrans == null)
                {
                    locusTrans = charaLogic.wepObj.transform;
                }

                // GameObject.Find returns only active objects, so the template must be active in
                // the scene.
                var locusTemplate = GameObject.Find("WeaponLoucusEffect");
                if (locusTemplate != null)
                {
                    var locusObj = UnityEngine.Object.Instantiate(locusTemplate.gameObject) as GameObject;
                    var locusLine = locusObj.GetComponent<LocusLine>();
                    if (locusLine != null)
                    {
                        // The copy is parented next to the template under the same parent; the
                        // transform parent setter keeps its world pose.
                        locusObj.transform.parent = locusTemplate.transform.parent;
                        // The override key is a CRC32 of the weapon's name plus the command id of
                        // the playing action; cmd_id stays 0 when the weapon has no BattleChara.
                        var tag_id = CRC.CRC32(charaLogic.wepObj.name);
                        uint cmd_id = 0u;
                        // weaponObj now refers to the weapon, so BattleChara is looked up on the
                        // weapon object.
                        var battleChara = weaponObj.GetComponent<BattleChara>();
                        if (battleChara != null)
                        {
                            cmd_id = battleChara.playAction.cmdData.cmdId;
                        }

                        LocusLine.OverrideParameter overrider = null;
                        // With no matching entry, overrider stays null and SetupLocus receives
                        // null, so the template's own parameters apply.
                        var locusDataInfo = GameDataManager.EffectLocus.SearchData(tag_id, cmd_id);
                        if (locusDataInfo != null)
                        {
                            overrider = new LocusLine.OverrideParameter
                            {
                                width_scale = locusDataInfo.weight_scale,
                                life_length = locusDataInfo.life_length,
                                edit1 = new Color32(locusDataInfo.edit1_r, locusDataInfo.edit1_g, locusDataInfo.edit1_b, locusDataInfo.edit1_a),
                                edit2 = new Color32(locusDataInfo.edit2_r, locusDataInfo.edit2_g, locusDataInfo.edit2_b, locusDataInfo.edit2_a),
                                edit3 = new Color32(locusDataInfo.edit3_r, locusDataInfo.edit3_g, locusDataInfo.edit3_b, locusDataInfo.edit3_a)
                            };
                        }

                        locusLine.SetupLocus(locusTrans, time, null, overrider);
                        // Slot 0 holds the first weapon's trail; OnMotEventLocusEffect2 fills slot
                        // 1.
                        charaLogic.SetWeaponLocusLine(locusLine, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of OnMotEventLocusEffect for the second weapon (wepObj2): it looks for trc00
        /// under that weapon and stores the resulting trail in slot 1.
        /// </summary>
        public void OnMotEventLocusEffect2(float time)
        {
            var weaponObj = base.gameObject;
            var charaLogic = weaponObj.GetComponent<GameCharaLogic>();
            if (charaLogic != null && charaLogic.wepObj2 != null)
            {
                weaponObj = charaLogic.wepObj2;
                Transform locusTrans = null;
                foreach (Transform child in charaLogic.wepObj2.transform)
                {
                    if (child.name == "trc00")
                    {
                        locusTrans = child;
                        break;
                    }
                }

                if (locusTrans == null)
                {
                    locusTrans = charaLogic.wepObj2.transform;
                }

                var locusTemplate = GameObject.Find("WeaponLoucusEffect");
                if (locusTemplate != null)
                {
                    var locusObj = UnityEngine.Object.Instantiate(locusTemplate.gameObject) as GameObject;
                    var locusLine = locusObj.GetComponent<LocusLine>();
                    if (locusLine != null)
                    {
                        locusObj.transform.parent = locusTemplate.transform.parent;
                        var tag_id = CRC.CRC32(charaLogic.wepObj.name);
                        uint cmd_id = 0u;
                        var battleChara = weaponObj.GetComponent<BattleChara>();
                        if (battleChara != null)
                        {
                            cmd_id = battleChara.playAction.cmdData.cmdId;
                        }

                        LocusLine.OverrideParameter overrider = null;
                        var locusDataInfo = GameDataManager.EffectLocus.SearchData(tag_id, cmd_id);
                        if (locusDataInfo != null)
                        {
                            overrider = new LocusLine.OverrideParameter
                            {
                                width_scale = locusDataInfo.weight_scale,
                                life_length = locusDataInfo.life_length,
                                edit1 = new Color32(locusDataInfo.edit1_r, locusDataInfo.edit1_g, locusDataInfo.edit1_b, locusDataInfo.edit1_a),
                                edit2 = new Color32(locusDataInfo.edit2_r, locusDataInfo.edit2_g, locusDataInfo.edit2_b, locusDataInfo.edit2_a),
                                edit3 = new Color32(locusDataInfo.edit3_r, locusDataInfo.edit3_g, locusDataInfo.edit3_b, locusDataInfo.edit3_a)
                            };
                        }

                        locusLine.SetupLocus(locusTrans, time, null, overrider);
                        charaLogic.SetWeaponLocusLine(locusLine, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the named material animation preset with false as the second argument; ignored
        /// when the object has no MaterialAnimePlayerPreset.
        /// </summary>
        public void OnMotEventPlayMaterialAnimePreset(string _preset_name)
        {
            var presetPlayer = base.gameObject.GetComponent<MaterialAnimePlayerPreset>();
            if (presetPlayer != null)
            {
                presetPlayer.PlayPreset(_preset_name, false);
            }
        }

        /// <summary>
        /// Moves the first weapon off its attach point and directly under the character's
        /// GameCharaLogic transform; the parent setter keeps the weapon's world position and
        /// rotation.
        /// </summary>
        public void OnRemoveWeapon()
        {
            var weaponObj = base.gameObject;
            var charaLogic = weaponObj.GetComponent<GameCharaLogic>();
            if (charaLogic != null && charaLogic.wepObj != null)
            {
                weaponObj = charaLogic.wepObj;
                charaLogic.wepObj.transform.parent = charaLogic.transform;
            }
        }

        /// <summary>
        /// Re-parents the first weapon to the first active transform under the character named
        /// _attach_pos_name and snaps it there with zero offset and identity rotation. An unknown
        /// name leaves the weapon where it is.
        /// </summary>
        public void OnReAttachWeapon(string _attach_pos_name)
        {
            var charaLogic = base.gameObject.GetComponent<GameCharaLogic>();
            if (charaLogic != null && charaLogic.wepObj != null)
            {
                var descendants = charaLogic.GetComponentsInChildren<Transform>();
                foreach (var attachPoint in descendants)
                {
                    if (attachPoint.name == _attach_pos_name)
                    {
                        charaLogic.wepObj.transform.parent = attachPoint;
                        charaLogic.wepObj.transform.localPosition = Vector3.zero;
                        charaLogic.wepObj.transform.localRotation = Quaternion.identity;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same as OnReAttachWeapon, applied to the second weapon (wepObj2).
        /// </summary>
        public void OnReAttachWeapon2(string _attach_pos_name)
        {
            var charaLogic = base.gameObject.GetComponent<GameCharaLogic>();
            if (charaLogic != null && charaLogic.wepObj2 != null)
            {
                var descendants = charaLogic.GetComponentsInChildren<Transform>();
                foreach (var attachPoint in descendants)
                {
                    if (attachPoint.name == _attach_pos_name)
                    {
                        charaLogic.wepObj2.transform.parent = attachPoint;
                        charaLogic.wepObj2.transform.localPosition = Vector3.zero;
                        charaLogic.wepObj2.transform.localRotation = Quaternion.identity;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Has BattleManager play the boss-death SE and telop for this BattleChara; skipped when
        /// the object has none.
        /// </summary>
        public void OnPlayBossDeadTelop()
        {
            var battleChara = base.gameObject.GetComponent<BattleChara>();
            if (battleChara != null)
            {
                BattleManager.PlayBossDeathSeTelop(battleChara);
            }
        }

        /// <summary>
        /// Calls PlayNextSkillTelop on this object's components, if any has it.
        /// </summary>
        public void OnPlayNextSkillNameTelop()
        {
            SendMessage("PlayNextSkillTelop", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The SE plays only while BattleManager reports the boss kill camera as playing; otherwise
        /// the event is dropped.
        /// </summary>
        public void OnMotEventSE_KillCamera(int _seId)
        {
            if (BattleManager.IsPlayBossKillCamera())
            {
                var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, _seId, 1f, 0f, 0f);
                if (soundData != null)
                {
                    soundData.SetPos(gameObject.transform.position);
                }
            }
        }
    }
