/*
 * Sends avatar calls to the avatar stored script and maps each reply to a per-action response
 * type. The args getter wraps the action's name as key and a per-action argument object, always
 * adding a signature. ResponseCallback runs IsOKCheck and creates the matching ResponseParam,
 * reading reply data only for list_portrait. RequestParam_update_avatar turns its local part
 * numbers into server codes through its Sv_ properties, which put the gender digit, or 3, in front
 * of each part number. Wherever args or ResponseCallback cast the constructor's request, it must
 * be the RequestParam type of the chosen action, or the cast throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using libgss;

namespace Net
{
    public class AvatarStoredAction : NetAction
    {
        private AvatarStoredAction.ActionName m_actionName;

        public AvatarStoredAction(AvatarStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
        {
            this.m_actionName = _action_name;
            this.m_requestParam = _req;
        }

        public override string actionName
        {
            get
            {
                return "execute";
            }
        }

        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
                dictionary.Add("name", new JSONObject("AvatarRubyStoredScript"));
                dictionary.Add("key", new JSONObject(this.m_actionName.ToString()));
                JSONObject jsonobject = new JSONObject();
                switch (this.m_actionName)
                {
                    case AvatarStoredAction.ActionName.set_age_cd:
                        {
                            AvatarStoredAction.RequestParam_set_age_cd requestParam_set_age_cd = (AvatarStoredAction.RequestParam_set_age_cd)this.m_requestParam;
                            // The client age value is converted by DataUtil.ToAgeCodeFromClient,
                            // the same conversion update_avatar uses.
                            jsonobject.set("age_cd", ApiCommonData.DataUtil.ToAgeCodeFromClient(requestParam_set_age_cd.age_cd));
                            break;
                        }
                    case AvatarStoredAction.ActionName.update_avatar:
                        {
                            AvatarStoredAction.RequestParam_update_avatar requestParam_update_avatar = (AvatarStoredAction.RequestParam_update_avatar)this.m_requestParam;
                            jsonobject.set("char_name", requestParam_update_avatar.char_name);
                            jsonobject.set("gender", requestParam_update_avatar.gender);
                            jsonobject.set("age_cd", ApiCommonData.DataUtil.ToAgeCodeFromClient(requestParam_update_avatar.age_cd));
                            jsonobject.set("voice", requestParam_update_avatar.voice);
                            // The job enum goes out as its label text from LabeledEnum.ToLabel,
                            // not as a number.
                            jsonobject.set("job", LabeledEnum.ToLabel(requestParam_update_avatar.job));
                            // gold is sent only when positive; 0 or a negative value leaves the
                            // key out.
                            if (requestParam_update_avatar.gold > 0)
                            {
                                jsonobject.set("gold", requestParam_update_avatar.gold);
                            }
                            JSONObject avatar_cds = new JSONObject();
                            // Part codes go through the Sv_ properties. The four offsets below are
                            // sent unchanged.
                            avatar_cds.set("body_type", requestParam_update_avatar.Sv_body_type);
                            avatar_cds.set("hair_type", requestParam_update_avatar.Sv_hair_type);
                            avatar_cds.set("face_type", requestParam_update_avatar.Sv_face_type);
                            avatar_cds.set("eyebrow_type", requestParam_update_avatar.Sv_eyebrow_type);
                            avatar_cds.set("eye_type", requestParam_update_avatar.Sv_eye_type);
                            avatar_cds.set("mouth_type", requestParam_update_avatar.Sv_mouth_type);
                            avatar_cds.set("special_type", requestParam_update_avatar.Sv_special_type);
                            avatar_cds.set("skin_type", requestParam_update_avatar.Sv_skin_type);
                            avatar_cds.set("lip_type", requestParam_update_avatar.Sv_lip_type);
                            avatar_cds.set("hair_color_type", requestParam_update_avatar.Sv_hair_color_type);
                            avatar_cds.set("eye_color_type", requestParam_update_avatar.Sv_eye_color_type);
                            avatar_cds.set("brow_offset_x", requestParam_update_avatar.brow_offset_x);
                            avatar_cds.set("brow_offset_y", requestParam_update_avatar.brow_offset_y);
                            avatar_cds.set("eye_offset_x", requestParam_update_avatar.eye_offset_x);
                            avatar_cds.set("eye_offset_y", requestParam_update_avatar.eye_offset_y);
                            jsonobject.set("avatar_cds", avatar_cds);
                            break;
                        }
                    case AvatarStoredAction.ActionName.set_god_dice_level:
                        {
                            AvatarStoredAction.RequestParam_set_god_dice_level requestParam_set_god_dice_level = (AvatarStoredAction.RequestParam_set_god_dice_level)this.m_requestParam;
                            jsonobject.set("level", requestParam_set_god_dice_level.level);
                            break;
                        }
                    case AvatarStoredAction.ActionName.list_portrait:
                        {
                            AvatarStoredAction.RequestParam_list_portrait requestParam_list_portrait = (AvatarStoredAction.RequestParam_list_portrait)this.m_requestParam;
                            // With a null or empty player_ids, the arguments hold only the
                            // signature, and updated_after is dropped even if it was set.
                            if (requestParam_list_portrait.player_ids != null && 0 < requestParam_list_portrait.player_ids.Length)
                            {
                                JSONObject player_ids = new JSONObject();
                                for (int i = 0; i < requestParam_list_portrait.player_ids.Length; i++)
                                {
                                    player_ids.add(requestParam_list_portrait.player_ids[i]);
                                }
                                jsonobject.set("player_ids", player_ids);
                                // The flag decides, not the value: updated_after is sent whenever
                                // its setter ran, even if it was assigned default(DateTime).
                                if (requestParam_list_portrait.is_set_updated_after)
                                {
                                    // DateTime.ToString with a culture uses that culture's general
                                    // date and time pattern, so the text follows ja-JP whatever
                                    // the device culture is.
                                    CultureInfo cultureInfo = new CultureInfo("ja-JP");
                                    jsonobject.set("updated_after", requestParam_list_portrait.updated_after.ToString(cultureInfo));
                                }
                            }
                            break;
                        }
                    case AvatarStoredAction.ActionName.update_portrait:
                        {
                            AvatarStoredAction.RequestParam_update_portrait requestParam_update_portrait = (AvatarStoredAction.RequestParam_update_portrait)this.m_requestParam;
                            // The image bytes are sent as a Base64 string. A null array makes
                            // Convert.ToBase64String throw.
                            jsonobject.set("portrait", Convert.ToBase64String(requestParam_update_portrait.portrait));
                            break;
                        }
                    default:
                        // status_bar_info has no case above and lands here.
                        jsonobject = JSONObject.NullObject;
                        break;
                }
                jsonobject.set("signature", DateTime.Now.Ticks.ToString());
                dictionary.Add("args", jsonobject);
                return dictionary;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult actionResult = new ActionResult();
            bool result = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            // IsOKCheck fills error_code through ref. Its result is the final flag for every
            // action except list_portrait.
            result = ActionApi.IsOKCheck(_json, ref error_code);
            switch (this.m_actionName)
            {
                case AvatarStoredAction.ActionName.set_age_cd:
                    {
                        AvatarStoredAction.ResponseParam_set_age_cd responseParam_set_age_cd = new AvatarStoredAction.ResponseParam_set_age_cd();
                        actionResult.responses = responseParam_set_age_cd;
                        break;
                    }
                case AvatarStoredAction.ActionName.set_god_dice_level:
                    {
                        AvatarStoredAction.ResponseParam_set_god_dice_level responseParam_set_god_dice_level = new AvatarStoredAction.ResponseParam_set_god_dice_level();
                        actionResult.responses = responseParam_set_god_dice_level;
                        break;
                    }
                case AvatarStoredAction.ActionName.update_avatar:
                    {
                        AvatarStoredAction.ResponseParam_update_avatar responseParam_update_avatar = new AvatarStoredAction.ResponseParam_update_avatar();
                        actionResult.responses = responseParam_update_avatar;
                        break;
                    }
                // This response gets only is_ok and error_code; no fields are read from the reply
                // for it.
                case AvatarStoredAction.ActionName.status_bar_info:
                    {
                        AvatarStoredAction.ResponseParam_status_bar_info responseParam_status_bar_info = new AvatarStoredAction.ResponseParam_status_bar_info();
                        actionResult.responses = responseParam_status_bar_info;
                        break;
                    }
                case AvatarStoredAction.ActionName.list_portrait:
                    {
                        // The request is read again so ParsePortraitInfoList can match portraits
                        // against the requested player_ids.
                        AvatarStoredAction.RequestParam_list_portrait requestParam_list_portrait = (AvatarStoredAction.RequestParam_list_portrait)this.m_requestParam;
                        AvatarStoredAction.ResponseParam_list_portrait responseParam_list_portrait = new AvatarStoredAction.ResponseParam_list_portrait();
                        // portrait_list is filled through ref. The result is then forced to true
                        // whatever IsOKCheck returned, while error_code keeps IsOKCheck's value.
                        ApiCommonData.ParsePortraitInfoList(_json, requestParam_list_portrait.player_ids, ref responseParam_list_portrait.portrait_list);
                        result = true;
                        actionResult.responses = responseParam_list_portrait;
                        break;
                    }
                case AvatarStoredAction.ActionName.update_portrait:
                    {
                        AvatarStoredAction.ResponseParam_update_portrait responseParam_update_portrait = new AvatarStoredAction.ResponseParam_update_portrait();
                        actionResult.responses = responseParam_update_portrait;
                        break;
                    }
            }
            // Every ActionName member has a case above, so responses is set before these lines
            // run.
            actionResult.responses.is_ok = result;
            actionResult.responses.error_code = error_code;
            return actionResult;
        }

        public enum ActionName
        {
            /// <summary>
            /// Each member's name is sent as the key text, so renaming one changes the request.
            /// </summary>
            set_age_cd,
            update_avatar,
            set_god_dice_level,
            status_bar_info,
            list_portrait,
            update_portrait
        }

        public class RequestParam_set_age_cd : NetAction.RequestParam
        {
            public int age_cd;
        }

        public class ResponseParam_set_age_cd : ActionResult.Response
        {
        }

        public class RequestParam_update_avatar : NetAction.RequestParam
        {
            /// <summary>
            /// Only a positive amount is sent.
            /// </summary>
            public int gold;

            public string char_name;

            public int gender;

            public int age_cd;

            public int voice;

            public ApiCommonData.JobType job;

            public int body_type;

            public int hair_type;

            public int face_type;

            public int eyebrow_type;

            public int eye_type;

            public int mouth_type;

            public int lip_type;

            public int special_type;

            public int skin_type;

            public int hair_color_type;

            public int eye_color_type;

            public int brow_offset_x;

            public int brow_offset_y;

            public int eye_offset_x;

            public int eye_offset_y;

            /// <summary>
            /// body_type is sent raw, unlike the other part types, which go through LocalToServer.
            /// </summary>
            public int Sv_body_type
            {
                get
                {
                    return this.body_type;
                }
            }

            public int Sv_hair_type
            {
                get
                {
                    return this.LocalToServer(this.hair_type, false);
                }
            }

            public int Sv_face_type
            {
                get
                {
                    return this.LocalToServer(this.face_type, false);
                }
            }

            public int Sv_eyebrow_type
            {
                get
                {
                    return this.LocalToServer(this.eyebrow_type, false);
                }
            }

            public int Sv_eye_type
            {
                get
                {
                    return this.LocalToServer(this.eye_type, false);
                }
            }

            public int Sv_mouth_type
            {
                get
                {
                    return this.LocalToServer(this.mouth_type, false);
                }
            }

            /// <summary>
            /// Lip, skin, hair colour and eye colour use the common prefix 3 instead of gender.
            /// </summary>
            public int Sv_lip_type
            {
                get
                {
                    return this.LocalToServer(this.lip_type, true);
                }
            }

            public int Sv_special_type
            {
                get
                {
                    return this.LocalToServer(this.special_type, false);
                }
            }

            public int Sv_skin_type
            {
                get
                {
                    return this.LocalToServer(this.skin_type, true);
                }
            }

            public int Sv_hair_color_type
            {
                get
                {
                    return this.LocalToServer(this.hair_color_type, true);
                }
            }

            public int Sv_eye_color_type
            {
                get
                {
                    return this.LocalToServer(this.eye_color_type, true);
                }
            }

            /// <summary>
            /// Joins the prefix and the part number as text and parses the result back to int. The
            /// prefix is gender unless _is_common is set, in which case it is 3. For example,
            /// gender 2 and hair_type 15 give "215", which is 215; lip_type 4 with the common
            /// prefix gives "34". A negative number, or a joined value too large for int, makes
            /// int.Parse throw.
            /// </summary>
            public int LocalToServer(int _parts, bool _is_common = false)
            {
                return int.Parse((((!_is_common) ? this.gender : 3)).ToString() + _parts.ToString());
            }
        }

        public class ResponseParam_update_avatar : ActionResult.Response
        {
        }

        public class RequestParam_set_god_dice_level : NetAction.RequestParam
        {
            public int level;
        }

        public class ResponseParam_set_god_dice_level : ActionResult.Response
        {
        }

        public class RequestParam_status_bar_info : NetAction.RequestParam
        {
        }

        public class ResponseParam_status_bar_info : ActionResult.Response
        {
            public struct StatusBarCharaInfo
            {
                public string player_id;

                public int level;

                public int max_hp;

                public int max_mp;

                public int hp;

                public int mp;
            }

            public AvatarStoredAction.ResponseParam_status_bar_info.StatusBarCharaInfo[] m_chara_list;
        }

        public class RequestParam_list_portrait : NetAction.RequestParam
        {
            /// <summary>
            /// Records whether updated_after was ever assigned; nothing resets it once set.
            /// </summary>
            private bool _is_set_updated_after;

            private DateTime _updated_after = default(DateTime);

            /// <summary>
            /// Sent in order as a JSON array, and also passed to ParsePortraitInfoList when the
            /// reply is read.
            /// </summary>
            public string[] player_ids;

            public DateTime updated_after
            {
                get
                {
                    return this._updated_after;
                }

                // Setting the value also sets the flag that args checks before sending
                // updated_after.
                set
                {
                    this._updated_after = value;
                    this._is_set_updated_after = true;
                }
            }

            public bool is_set_updated_after
            {
                get
                {
                    return this._is_set_updated_after;
                }
            }
        }

        public class ResponseParam_list_portrait : ActionResult.Response
        {
            /// <summary>
            /// Filled by ApiCommonData.ParsePortraitInfoList in ResponseCallback.
            /// </summary>
            public ApiCommonData.PortraitInfo[] portrait_list;

            public bool test;
        }

        public class RequestParam_update_portrait : NetAction.RequestParam
        {
            /// <summary>
            /// Raw image bytes; args Base64-encodes them.
            /// </summary>
            public byte[] portrait;
        }

        public class ResponseParam_update_portrait : ActionResult.Response
        {
        }
    }
}
