/*
 * Editor-side capture tool that renders a placed CaptureObject with an Animation to a transparent
 * square PNG and saves the matching camera setup as text. Each OnGUI pass looks up the first
 * active CaptureObject; when a different one appears, BuildCameraInfo restores the view camera
 * from its enemy_type .dat file through ScriptInterpreter or falls back to defaults. The Capture
 * button writes CreateCameraInfo's text, then renders through m_use_camera with EasyCapture and
 * saves the texture. GetPlayingAnimationState finds the dominant motion for both the pause toggle
 * and the saved motion line.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System;

public class CaptureMain : MonoBehaviour
{
	public ViewCamera		m_view_camera = null;
	public Camera			m_use_camera = null;
	public DebugMenu		m_debug_menu;
	/// <summary>
	/// Edited through the text field and run through int.Parse on every Capture click, for both
	/// width and height; text that is not a number throws there.
	/// </summary>
	public string			m_capture_resolution = "94";

	/// <summary>
	/// Each entry wraps one static handler below; BuildCameraInfo hands this table to
	/// ScriptInterpreter.Parse together with this instance, which the handlers cast back from
	/// _param.
	/// </summary>
	static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag( CAMERA_POS ),
		new ScriptInterpreter.Tag( CAMERA_ROT ),
		new ScriptInterpreter.Tag( CAMERA_SCL ),
		new ScriptInterpreter.Tag( CAMERA_ORTHO ),
		new ScriptInterpreter.Tag( CHARA_MOTION )
	};

	/// <summary>
	/// Holds only the latest capture, and is destroyed in the same click after the PNG is written.
	/// </summary>
	EasyCapCtx			m_cap_ctx = null;
	/// <summary>
	/// Comparing against the last object seen makes BuildCameraInfo run once per newly placed
	/// object rather than on every GUI event.
	/// </summary>
	UnityEngine.Object	m_before_obj = null;
	string				info_label = string.Empty;

	void OnGUI()
	{
		if( null == m_view_camera || null == m_use_camera ) {
			return;
		}

		GUILayout.BeginArea(new Rect(10, Screen.height - 80, 500, 300));
		GUILayout.Label( info_label );

		CaptureObject parent_cap = null;
		UnityEngine.Object obj = UnityEngine.Object.FindObjectOfType( typeof(CaptureObject) );
		if( null != obj ) {
			parent_cap = obj as CaptureObject;

			// Objects without an Animation component get neither the Capture button nor a message
			// update.
			if( null != parent_cap && null != parent_cap.gameObject.GetComponent<Animation>() ) {
				if( obj != m_before_obj ) {
					BuildCameraInfo( parent_cap );
					info_label = "カメラを調整してCaptureボタンを押してください。";
					m_before_obj = obj;
				}

				if (GUILayout.Button("Capture", GUILayout.MaxWidth(200))) {
					// キャプチャ保存関連の処理ができる
					string output_dir = Application.dataPath;
					// Dropping the last path segment of Application.dataPath puts output beside
					// Assets, e.g. ".../Proj/Assets" becomes ".../Proj/EnemyCapture".
					int last_path_sep_idx = output_dir.LastIndexOf( "/" );
					if( 0 <= last_path_sep_idx ) {
						output_dir = output_dir.Remove( last_path_sep_idx );
					}
					output_dir += "/EnemyCapture";

					if( !File.Exists( output_dir ) ) {
						Directory.CreateDirectory( output_dir );
					}

					// Named after the GameObject, so capturing the same object again overwrites
					// its PNG.
					string output_file = Path.Combine(output_dir, parent_cap.name + ".png");

					//カメラ情報出力
					output_dir = Application.dataPath;
					last_path_sep_idx = output_dir.LastIndexOf( "/" );
					if( 0 <= last_path_sep_idx ) {
						output_dir = output_dir.Remove( last_path_sep_idx );
					}
					output_dir += "/EnemyCapture/Data";

					if( !File.Exists( output_dir ) ) {
						Directory.CreateDirectory( output_dir );
					}
					if( null != parent_cap.monsterBase ) {
						// Integer division groups ids by hundreds: ids 1203 and 1250 both write
						// enemy_type_12.dat and so share one camera setup.
						output_dir = Path.Combine( output_dir, "enemy_type_"+ (parent_cap.monsterBase.id / 100) +".dat");

						// Written before the render, so the file records the camera exactly as it
						// was when the button was pressed.
						File.WriteAllText( output_dir, CreateCameraInfo() );
					}

					m_cap_ctx = EasyCapture.CaptureRequest(true,	//透過キャプチャ
														int.Parse( m_capture_resolution ), int.Parse( m_capture_resolution ),
														false,
														parent_cap.gameObject, m_use_camera );

					// The PNG is only written when the context is usable; the context is destroyed
					// in both cases.
					if( m_cap_ctx.status == EasyCapture.Status.Usable ) {
						byte[] write_image = m_cap_ctx.texture.EncodeToPNG();
						File.WriteAllBytes(output_file, write_image);
					}

					m_cap_ctx.Destroy();
					info_label = "キャプチャ成功 -> " + output_file;
				}

				GUILayout.Label( "保存するテクスチャサイズ＝" );
				m_capture_resolution = GUI.TextField(new Rect(180, 52, 50, 20), m_capture_resolution);
			}
		}
		else {
			info_label = "キャプチャするモンスターを配置してください。\n（デバッグメニュー > +デザイナー/サウンド > エネミーキャプチャ > エネミーを配置する）";
		}
		GUILayout.EndArea();

		if( null != parent_cap ) {
			// Drawn whenever a CaptureObject was found, even one without Animation, in which case
			// the button does nothing.
			GUILayout.BeginArea(new Rect( Screen.width - 203, 10, 200, 300));
			if (GUILayout.Button("Motion Pause", GUILayout.MinHeight(30))) {
				AnimationState state = GetPlayingAnimationState();

				if( null != state ) {
					// Toggles between frozen (0) and normal speed (1); a negative speed also
					// counts as paused and resumes at 1.
					if( 0.0f < state.speed ) {
						state.speed = 0;
					}
					else {
						state.speed = 1;
					}
				}
			}
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Re-finds the CaptureObject itself so CreateCameraInfo can call it too. Returns the enabled
	/// state with the highest weight, keeping the first on ties; e.g. walk 0.3, idle 0.7 and a
	/// disabled attack 1.0 give idle. Returns null when nothing is enabled or there is no
	/// Animation.
	/// </summary>
	AnimationState GetPlayingAnimationState()
	{
		UnityEngine.Object obj = UnityEngine.Object.FindObjectOfType( typeof(CaptureObject) );
		if( null != obj ) {
			CaptureObject parent_cap = obj as CaptureObject;

			if( null != parent_cap ) {
				Animation anim = parent_cap.gameObject.GetComponent<Animation>();
				if( null != anim ) {
					string max_weight_key = string.Empty;
					// Starting below zero lets an enabled state with weight 0 still be chosen.
					float max_weight = -1.0f;
					foreach( AnimationState state in anim ) {
						if(!state.enabled) {
							continue;
						}

						if( state.weight > max_weight ) {
							max_weight_key = state.name;
							max_weight = state.weight;
						}
					}

					if( !string.IsNullOrEmpty( max_weight_key ) ) {
						return anim[max_weight_key];
					}
				}
			}
		}

		return null;
	}

	/*
	 * Camera情報.datファイル形式
	 * [Camera O Info]
	 * CAMERA_POS	x, y, z;
	 * CAMERA_ROT	x, y, z, w;
	 * CAMERA_SCL	x, y, z;
	 * CAMERA_ORTHO	num;
	 * 
	 * [CHARA_MOTION]
	 * こっちはビューワーで使用する。
	 * CHARA_MOTION	(motion_name), (playtime);
	 */
	string CreateCameraInfo()
	{
		// Emits the same tag lines that BuildCameraInfo parses back, one statement per line ending
		// in a semicolon.
		string result = string.Empty;
		result += "CAMERA_POS\t" + m_view_camera.transform.localPosition[0] + ", " + m_view_camera.transform.localPosition[1] + ", " + m_view_camera.transform.localPosition[2] + ";\n";
		// Stored as raw x, y, z, w quaternion components, which CAMERA_ROT writes back one by one.
		result += "CAMERA_ROT\t" + m_view_camera.transform.localRotation[0] + ", " + m_view_camera.transform.localRotation[1] + ", " + m_view_camera.transform.localRotation[2] + ", " + m_view_camera.transform.localRotation[3] + ";\n";
		result += "CAMERA_SCL\t" + m_view_camera.transform.localScale[0] + ", " + m_view_camera.transform.localScale[1] + ", " + m_view_camera.transform.localScale[2] + ";\n";
		// Read from m_use_camera but, on load, handed to m_view_camera.ResetParam by CAMERA_ORTHO.
		result += "CAMERA_ORTHO\t" + m_use_camera.orthographicSize + ";\n";

		AnimationState playing_state = GetPlayingAnimationState();
		if( null != playing_state ) {
			// Saves the dominant motion and its current time so CHARA_MOTION can restore that
			// pose; omitted when no motion is enabled.
			result += "CHARA_MOTION\t" + playing_state.name + ", " + playing_state.time + ";\n";
		}

		return result;
	}

	/// <summary>
	/// Does nothing when the object has no monsterBase, so the camera keeps its previous pose.
	/// </summary>
	void BuildCameraInfo( CaptureObject _capObj )
	{
		if( null != _capObj.monsterBase ) {
			string mainDir = Application.dataPath;
			int last_path_sep_idx = mainDir.LastIndexOf( "/" );
			if( 0 <= last_path_sep_idx ) {
				mainDir = mainDir.Remove( last_path_sep_idx );
			}

			string prepath = mainDir + "/EnemyCapture/Data";
			prepath = Path.Combine( prepath, "enemy_type_"+ (_capObj.monsterBase.id / 100) +".dat");

			if( File.Exists( prepath ) ) {
				//存在しているのでファイルを開いて読み込む
				string prepath_text = File.ReadAllText( prepath );
				if( null != prepath_text ) {
					//行分割
					ScriptInterpreter.Parse( prepath_text, this, SM_TAG_TABLE );
				}
			}
			// デフォルト値反映
			else {
				// Defaults used when no saved file exists: ResetParam(5), origin, turned 180
				// degrees around Y, unit scale.
				m_view_camera.ResetParam( 5.0f );
				m_view_camera.transform.localPosition = Vector3.zero;
				m_view_camera.transform.localRotation = Quaternion.Euler( 0.0f, 180.0f, 0.0f );
				m_view_camera.transform.localScale = Vector3.one;
			}
		}
	}

	static ScriptInterpreter.Result CAMERA_POS(object _param, ScriptArg[] _args)
	{
		// Each handler returns Failure on too few arguments without touching the camera; extra
		// arguments are ignored.
		if( _args.Length < 3 ) {
			return ScriptInterpreter.Result.Failure;
		}

		Vector3 vec = Vector3.zero;
		vec[0] = _args[0].FloatValue;
		vec[1] = _args[1].FloatValue;
		vec[2] = _args[2].FloatValue;

		((CaptureMain)_param).m_view_camera.transform.localPosition = vec;

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result CAMERA_ROT(object _param, ScriptArg[] _args)
	{
		if( _args.Length < 4 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// Components are assigned directly in x, y, z, w order with no normalization.
		Quaternion qut = Quaternion.identity;
		qut[0] = _args[0].FloatValue;
		qut[1] = _args[1].FloatValue;
		qut[2] = _args[2].FloatValue;
		qut[3] = _args[3].FloatValue;

		((CaptureMain)_param).m_view_camera.transform.localRotation = qut;

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result CAMERA_SCL(object _param, ScriptArg[] _args)
	{
		if( _args.Length < 3 ) {
			return ScriptInterpreter.Result.Failure;
		}

		Vector3 vec = Vector3.zero;
		vec[0] = _args[0].FloatValue;
		vec[1] = _args[1].FloatValue;
		vec[2] = _args[2].FloatValue;

		((CaptureMain)_param).m_view_camera.transform.localScale = vec;

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result CAMERA_ORTHO(object _param, ScriptArg[] _args)
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		((CaptureMain)_param).m_view_camera.ResetParam( _args[0].FloatValue );

		return ScriptInterpreter.Result.Success;
	}
	static ScriptInterpreter.Result CHARA_MOTION(object _param, ScriptArg[] _args)
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// Works on whichever CaptureObject is found rather than on _param, and returns Success
		// even when none with an Animation exists. Plays the clip, jumps to the saved time and
		// sets speed 0 to hold that pose.
		UnityEngine.Object obj = UnityEngine.Object.FindObjectOfType( typeof(CaptureObject) );
		if( null != obj ) {
			CaptureObject parent_cap = obj as CaptureObject;

			if( null != parent_cap ) {
				Animation anim = parent_cap.gameObject.GetComponent<Animation>();
				if( null != anim ) {
					string motion_name = _args[0].StringValue;
					float motion_time = _args[1].FloatValue;

					anim.Play( motion_name );
					anim[motion_name].time = motion_time;
					anim[motion_name].speed = 0.0f;
				}
			}
		}

		return ScriptInterpreter.Result.Success;
	}

}
