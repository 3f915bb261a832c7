using System;
using UnityEngine;
    public class CharaMotEvent : MonoBehaviour
    {
        public enum FOOT_TYPE
        {
            LEFT,
            RIGHT
        }

        private GameObject m_lastEffect;

        public GameObject LastEffect => m_lastEffect;
        public void OnMotEventHit()
        {
            gameObject.SendMessage("CallHit", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Chooses the footstep sound: ride data overrides the id when found, and without the field
        /// sound set or foot SE enabled only one sound set gets a fallback sound.
        /// </summary>
        public void OnMotEventFootSE(FOOT_TYPE _type)
        {
            CharaManager.PlayFootEffect(gameObject, _type);
            var seId = 43500;
            var soundSet = SoundManager.SearchSoundSet("SE_FIELD");
            // The id is switched only when the field sound set is loaded; otherwise the default id
            // stays in place for the enabled-foot-SE case.
            if (soundSet != null)
            {
                seId = 20325;
            }

            // Either a loaded field sound set or the foot SE setting allows the normal footstep
            // sound.
            if (soundSet != null || CharaManager.IsEnableFootSE())
            {
                // Ride data is looked up by this object's name, so a renamed or cloned object may
                // not match.
                var rideData = GameDataManager.RideConfig.SearchRideData(base.gameObject.name);
                if (rideData != null)
                {
                    seId = (int)rideData.FootSeNameId;
                }

                // Play can return null, so the position is set only when a sound was started.
                var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, seId, 1f, 0f, 0f);
                if (soundData != null)
                {
                    soundData.SetPos(gameObject.transform.position);
                }
            }
            else
            {
                // With footstep sound disabled, only a character whose sound set is named
                // "CH_eb0010" still plays a sound here.
                var component = gameObject.GetComponent<GameCharaLogic>();
                if (component != null && component.soundSet != null && component.soundSet.GetSoundSetName() == "CH_eb0010")
                {
                    var soundData2 = SoundManager.Play(SND_TYP.SND_TYP_SE, 90000, 1f, 0f, 0f);
                    if (soundData2 != null)
                    {
                        soundData2.SetPos(gameObject.transform.position);
                    }
                }
            }
        }

        public void OnMotEventSE(int _seId)
        {
            var soundData = SoundManager.Play(SND_TYP.SND_TYP_SE, _seId, 1f, 0f, 0f);
            if (soundData != null)
            {
                soundData.SetPos(gameObject.transform.position);
            }
        }

        /// <summary>
        /// Spawns the effect at a child transform named by its EffectAnimation attachName, or at
        /// this object when none matches.
        /// </summary>
        public void OnMotEventEffect(GameObject _effect)
        {
            var transform = base.transform;
            var component = _effect.GetComponent<EffectAnimation>();
            if ((bool)component && component.attachName != null)
            {
                // Searches all descendants including inactive ones' parents' order; the first name
                // match wins.
                var componentsInChildren = GetComponentsInChildren<Transform>();
                foreach (var transform2 in componentsInChildren)
                {
                    if (transform2.name == component.attachName)
                    {
                        transform = transform2;
                        break;
                    }
                }
            }

            // The local name shadows base.gameObject, so base is used explicitly below for the
            // owner.
            var gameObject = UnityEngine.Object.Instantiate(_effect, transform.position, transform.rotation) as GameObject;
            var component2 = gameObject.GetComponent<EffectAnimation>();
            if (component2 != null)
            {
                component2.AttachGameObject(base.gameObject, transform.gameObject);
            }

            // AutoDelete is sent without requiring a receiver, so an effect with no handler stays
            // alive.
            gameObject.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
            // Only the most recent effect is kept; earlier ones are not tracked.
            m_lastEffect = gameObject;
        }

        /// <summary>
        /// Battle resources are tried first, then the general effect resources; an unknown name
        /// does nothing.
        /// </summary>
        public void OnMotEventEffectName(string _effectName)
        {
            var gameObject = BattleManager.GetEffectResource(_effectName);
            if (!(bool)gameObject)
            {
                gameObject = EffectManager.GetResource(_effectName);
                if (gameObject == null)
                {
                    return;
                }
            }

            OnMotEventEffect(gameObject);
        }

        public void OnMotEventTreasureBoxOpen()
        {
            // The message goes to the grandparent, so both parent levels must exist.
            if ((bool)base.gameObject.transform.parent && (bool)base.gameObject.transform.parent.parent)
            {
                base.gameObject.transform.parent.parent.SendMessage("OnTreasureBoxOpen", base.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void OnMotEventEnableMotionCancel()
        {
            SendMessage("SetEnableMotionCancel", true, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Creates a trail for the first weapon by cloning the scene object named
        /// "WeaponLoucusEffect" and storing it in slot 0.
        /// </summary>
        public void OnMotEventLocusEffect(float time)
        {
            var gameObject = base.gameObject;
            var component = gameObject.GetComponent<GameCharaLogic>();
            if (component != null && component.wepObj != null)
            {
                gameObject = component.wepObj;
                Transform transform = null;
                // Only direct children are checked for "trc00"; without one the trail follows the
                // weapon root.
                foreach (Transform transform2 in component.wepObj.transform)
                {
                    if (transform2.name == "trc00")
                    {
                        transform = transform2;
                        break;
                    }
                }

                if (transform == null)
                {
                    transform = component.wepObj.transform;
                }

                var gameObject2 = GameObject.Find("WeaponLoucusEffect");
                if (gameObject2 != null)
                {
                    // The clone shares the template's parent so it lives in the same hierarchy.
                    var gameObject3 = UnityEngine.Object.Instantiate(gameObject2.gameObject) as GameObject;
                    var component2 = gameObject3.GetComponent<LocusLine>();
                    if (component2 != null)
                    {
                        gameObject3.transform.parent = gameObject2.transform.parent;
                        // The lookup key is the CRC32 of the weapon name plus the current command
                        // id, 0 when no BattleChara is on the weapon.
                        var tag_id = CRC.CRC32(component.wepObj.name);
                        uint cmd_id = 0u;
                        // gameObject now refers to the weapon, so BattleChara is looked up on the
                        // weapon object.
                        var component3 = gameObject.GetComponent<BattleChara>();
                        if (component3 != null)
                        {
                            cmd_id = component3.playAction.cmdData.cmdId;
                        }

                        LocusLine.OverrideParameter overrider = null;
                        var locusDataInfo = GameDataManager.EffectLocus.SearchData(tag_id, cmd_id);
                        // With no matching locus data the trail uses its default parameters.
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

                        component2.SetupLocus(transform, time, null, overrider);
                        component.SetWeaponLocusLine(component2, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Same as OnMotEventLocusEffect but for the second weapon, stored in slot 1.
        /// </summary>
        public void OnMotEventLocusEffect2(float time)
        {
            var gameObject = base.gameObject;
            var component = gameObject.GetComponent<GameCharaLogic>();
            if (component != null && component.wepObj2 != null)
            {
                gameObject = component.wepObj2;
                Transform transform = null;
                foreach (Transform transform2 in component.wepObj2.transform)
                {
                    if (transform2.name == "trc00")
                    {
                        transform = transform2;
                        break;
                    }
                }

                if (transform == null)
                {
                    transform = component.wepObj2.transform;
                }

                var gameObject2 = GameObject.Find("WeaponLoucusEffect");
                if (gameObject2 != null)
                {
                    var gameObject3 = UnityEngine.Object.Instantiate(gameObject2.gameObject) as GameObject;
                    var component2 = gameObject3.GetComponent<LocusLine>();
                    if (component2 != null)
                    {
                        gameObject3.transform.parent = gameObject2.transform.parent;
                        // The tag is taken from the first weapon's name, so wepObj must also be
                        // set here.
                        var tag_id = CRC.CRC32(component.wepObj.name);
                        uint cmd_id = 0u;
                        var component3 = gameObject.GetComponent<BattleChara>();
                        if (component3 != null)
                        {
                            cmd_id = component3.playAction.cmdData.cmdId;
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

                        component2.SetupLocus(transform, time, null, overrider);
                        component.SetWeaponLocusLine(component2, 1);
                    }
                }
            }
        }

        public void OnMotEventPlayMaterialAnimePreset(string _preset_name)
        {
            var component = base.gameObject.GetComponent<MaterialAnimePlayerPreset>();
            if (component != null)
            {
                component.PlayPreset(_preset_name, false);
            }
        }

        /// <summary>
        /// Reparents the first weapon directly under the character root, keeping its world
        /// position.
        /// </summary>
        public void OnRemoveWeapon()
        {
            var gameObject = base.gameObject;
            var component = gameObject.GetComponent<GameCharaLogic>();
            if (component != null && component.wepObj != null)
            {
                gameObject = component.wepObj;
                component.wepObj.transform.parent = component.transform;
            }
        }

        /// <summary>
        /// Moves the first weapon onto the named attachment point and zeroes its local pose; an
        /// unknown name leaves it where it is.
        /// </summary>
        public void OnReAttachWeapon(string _attach_pos_name)
        {
            var component = base.gameObject.GetComponent<GameCharaLogic>();
            if (component != null && component.wepObj != null)
            {
                var componentsInChildren = component.GetComponentsInChildren<Transform>();
                foreach (var transform in componentsInChildren)
                {
                    if (transform.name == _attach_pos_name)
                    {
                        component.wepObj.transform.parent = transform;
                        component.wepObj.transform.localPosition = Vector3.zero;
                        component.wepObj.transform.localRotation = Quaternion.identity;
                        break;
                    }
                }
            }
        }

        public void OnReAttachWeapon2(string _attach_pos_name)
        {
            var component = base.gameObject.GetComponent<GameCharaLogic>();
            if (component != null && component.wepObj2 != null)
            {
                var componentsInChildren = component.GetComponentsInChildren<Transform>();
                foreach (var transform in componentsInChildren)
                {
                    if (transform.name == _attach_pos_name)
                    {
                        component.wepObj2.transform.parent = transform;
                        component.wepObj2.transform.localPosition = Vector3.zero;
                        component.wepObj2.transform.localRotation = Quaternion.identity;
                        break;
                    }
                }
            }
        }

        public void OnPlayBossDeadTelop()
        {
            var component = base.gameObject.GetComponent<BattleChara>();
            if (component != null)
            {
                BattleManager.PlayBossDeathSeTelop(component);
            }
        }

        public void OnPlayNextSkillNameTelop()
        {
            SendMessage("PlayNextSkillTelop", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Plays the sound only while the boss kill camera is running.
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
