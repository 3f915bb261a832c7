/*
 * Extracts a zip archive from the app's persistent data folder into that folder on a worker
 * thread, shows progress in an IMGUI panel, and then checks the result. The UnPack button starts
 * UnPackCoroutine, which waits for ExtractZip through ThreadedAction and then runs
 * UnPackChkCoroutine. UnZipFiles skips any entry whose resolved path leaves the target folder.
 * Static counters and timestamps are shared between the worker thread and OnGUI.
 */
using System.Collections;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;


using UnityEngine;

public class ZipTestScript : MonoBehaviour {
	
	public GUISkin gui_skin;
	
	public static string extracting_name;
	
	/// <summary>
	/// Runs the action on a new thread and lets a coroutine wait for it. If the action throws,
	/// the exception is logged and _isDone is still set so WaitForComplete ends.
	/// </summary>
	public class ThreadedAction {
		/// <summary>
		/// Written on the worker thread and read each frame from the main thread.
		/// </summary>
		private bool _isDone;
		
		public ThreadedAction(Action action)
		{
			// The thread starts inside the constructor, so work begins as soon as the object
			// exists; a null action just marks it done.
			Thread t = new Thread(() =>
			                      {
				try {
					if (action != null)
						action();
				} catch (Exception e) {
					Debug.LogException(e);
				} finally {
					_isDone = true;
				}
			});
			t.Start();
		}
		
		/// <summary>
		/// Checks once per frame, so completion is seen on the first frame after the flag is set.
		/// </summary>
		public IEnumerator WaitForComplete() {		
			while(!_isDone)
				yield return null;
		}
	}
	
	/// <summary>
	/// Total file entries and files written so far; OnGUI reads them while the worker thread
	/// updates them.
	/// </summary>
	public static int            entry_cnt = 0;
	public static int            extracted_cnt = 0;
	
	public static bool							no_backup						= false ;
	public static float							extract_per						= 0.0f ;

	/// <summary>
	/// Both start at MinValue, so the elapsed time shows 0 before any run and also while extraction
	/// runs.
	/// </summary>
	public static System.DateTime               start_time = DateTime.MinValue;
	public static System.DateTime               end_time= DateTime.MinValue;
	
	public static string ExtractTarget;
	public static string ExtractOutPath;

	/// <summary>
	/// Makes two passes: ZipFile counts file entries for the progress total, then ZipInputStream
	/// extracts the entries in archive order.
	/// </summary>
	public static void UnZipFiles(string ZipFile,string DestFolder)
	{
		ZipFile zf = new ZipFile(ZipFile);
		
		entry_cnt = 0;
		extracted_cnt = 0;
		
		foreach ( ZipEntry ze in zf){
			if ( ze.IsFile ){
				entry_cnt++;
			}
		}
		
		Debug.Log(string.Format("\"{0}\" zip file",ZipFile));
		//DestFolderのディレクトリ文字\\で区切る
		string folder = DestFolder.Replace( '/',System.IO.Path.DirectorySeparatorChar ).Replace('\\',System.IO.Path.DirectorySeparatorChar);
		//展開先のフルパス(末尾は区切り文字)
		string base_full_path = Path.GetFullPath( folder + System.IO.Path.DirectorySeparatorChar );
	
		//ファイルストリームを作成
		using (FileStream stream = new FileStream(ZipFile,FileMode.Open,FileAccess.Read,FileShare.Read))
		{
			// Streamから、ZipInputStreamを作成
			using (ZipInputStream zipStream = new ZipInputStream(stream))
			{
				//エントリーがなくなるまで処理する
				const int BUFFER_SIZE = 4096;
				ZipEntry ent;
				while( (ent = zipStream.GetNextEntry()) != null ){
					string file_or_dir_path = folder + System.IO.Path.DirectorySeparatorChar + ent.Name.Replace( '/', System.IO.Path.DirectorySeparatorChar ).Replace( '\\', System.IO.Path.DirectorySeparatorChar);
					//展開先フォルダの外を指すエントリは展開しない
					string full_path = Path.GetFullPath( file_or_dir_path );
					if ( !full_path.StartsWith( base_full_path, StringComparison.Ordinal ) )
					{
						Debug.LogError( string.Format( "skip entry outside of dest folder \"{0}\"", ent.Name ) );
						continue;
					}
					file_or_dir_path = full_path;
					
					Debug.Log (string.Format("extract file ・・・\"{0}\" ",file_or_dir_path));
					// アーカイブに格納されているディレクトリ階層に合わせて
					// あらかじめフォルダを作成しておく
					string dir = Path.GetDirectoryName(file_or_dir_path);
					// For a directory entry the resolved path ends in a separator, so this creates
					// that directory itself; for a file it creates the parent.
					Directory.CreateDirectory(dir);
					
					//ディレクトリなら戻る
					if (!ent.IsFile)
					{
						continue;
					}
					
					// ファイルデータの読み込みと書き込みを行う
					BinaryWriter writer =
						new BinaryWriter(new FileStream(file_or_dir_path, FileMode.Create));
					int readSize = BUFFER_SIZE;;
					byte[] data = new byte[BUFFER_SIZE];
					while (true) {
						// Read returns 0 at the end of the current entry, so this loop copies
						// exactly one entry.
						readSize = zipStream.Read(data, 0, data.Length);
						if (readSize > 0) {
							writer.Write(data, 0, readSize);
							
						} else {
							break;
						}
					}
					writer.Close();
					writer = null;
					if ( ent.IsFile ){
						extracted_cnt ++;
					}
				}
				// 後始末
				
				zipStream.Close();
				stream.Close();
			}
		}

	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	void OnGUI() {
		if (gui_skin != null)
			GUI.skin = gui_skin;
		
		GUI.Label(new Rect( 120.0f, 180.0f,800.0f,20.0f),"extrating・・・" + extracting_name );
		GUI.HorizontalSlider(new Rect( 10.0f, 180.0f,100.0f,20.0f) ,extract_per,0.0f,100.0f );	
		GUI.Label(new Rect( 120.0f, 200.0f,400.0f,20.0f),"extracted file num: " + extracted_cnt.ToString()+"/"+entry_cnt.ToString() );	
		// Slider return values are ignored, so both sliders only display progress.
		GUI.HorizontalSlider(new Rect( 10.0f, 200.0f,100.0f,20.0f) ,extracted_cnt,0.0f,entry_cnt );	
		
		// end_time equals start_time until the worker finishes, so the label shows 0 during
		// extraction.
		GUI.Label(new Rect( 120.0f, 240.0f,400.0f,20.0f),"解凍処理時間: " + (end_time - start_time).TotalSeconds.ToString()+"秒" );	
		
		if ( GUI.Button(new Rect(10.0f,10.0f,100.0f,100.0f),"UnPack") ){
			Debug.Log(string.Format("Unpack Start!"));
			start_time = System.DateTime.Now;
			end_time = System.DateTime.Now;
			StartCoroutine("UnPackCoroutine");
		}			
	}
	
	IEnumerator UnPackCoroutine(){
		
		extract_per = 0.0f;
		
		string fileName = "SGX410001.zip";
		
		string path = string.Empty;
		// ExtractZip reads these static paths on the worker thread, so they must be set before
		// ThreadedAction starts it.
		path = Application.persistentDataPath+System.IO.Path.DirectorySeparatorChar;
		//解凍元サンプル
		ExtractTarget    = path+fileName;
		//解凍先指定
		ExtractOutPath = Application.persistentDataPath;
		
		Debug.Log ("input zip path->"+ExtractTarget);
		Debug.Log ("ExtractOutPath->"+ExtractOutPath);
		
		ThreadedAction extractAction = new ThreadedAction(ExtractZip);
		yield return StartCoroutine(extractAction.WaitForComplete());
		
		Debug.Log(string.Format("Unpack Finish!"));
		
		end_time = System.DateTime.Now;
		
		Debug.Log(string.Format("Unpack Finish!  解凍処理時間={0} ",(end_time - start_time).TotalSeconds));

		yield return StartCoroutine(UnPackChkCoroutine());
		
	}
	
	IEnumerator UnPackChkCoroutine(){

		// Builds each expected path from ExtractOutPath without GetFullPath, and counts files that
		// are missing or cannot be opened.
		ZipFile zf = new ZipFile(ExtractTarget);
		
		int err_cnt = 0;
		
		foreach ( ZipEntry ze in zf){
			if ( ze.IsFile ){
				//展開先がアクセス可能かチェック
				//展開先のチェック
				string chk_filename = ExtractOutPath.Replace( '/', System.IO.Path.DirectorySeparatorChar ).Replace('\\', System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + ze.Name.Replace( '/', System.IO.Path.DirectorySeparatorChar ).Replace('\\', System.IO.Path.DirectorySeparatorChar);
				if ( !File.Exists(chk_filename) ){
					//存在しない
					err_cnt++;
					Debug.LogError( string.Format( "展開されていないファイルがありました・・・\"{0}\"", chk_filename ) );
				}else{
					FileStream stream = null;
					byte[] file_data = null;
					try{
						// 外部展開ファイル読み込み
						stream = new FileStream( chk_filename, FileMode.Open );
						file_data = new byte[stream.Length];
						stream.Read(file_data, 0, (int)stream.Length);
					}finally{
						//ファイルクローズ漏れ対策
						if( stream != null ) {
							stream.Close();
						}
						else {
							err_cnt++;
							Debug.LogError("File Open Error : " + chk_filename);
							
						}
					}
				}
				
			}
		}
		// Success is logged only when no entry was missing or failed to open.
		if ( err_cnt <= 0 ){
			Debug.Log("全ファイルの展開に成功!!");
		}
		yield return null;
	}
	
	void ExtractZip() {
		UnZipFiles(ExtractTarget,ExtractOutPath);
	}
} // class ZipTestScript
