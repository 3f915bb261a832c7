/*
 * Extracts a zip archive into a folder on a worker thread, then checks the result on a second
 * worker thread. UnpackStart resets the flags and starts UnPackCoroutine, which yields each frame
 * until the extraction thread is done. After that, unless the run was aborted or an error was
 * recorded, it runs the file check. Callers poll IsFinish, GetError and GetProgress. The counters,
 * the error count and m_aborting are written by the worker threads and read from the main thread
 * without any lock. Abort only raises a flag, and the workers stop when they next check it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// ZIPファイルの解凍処理を行うクラス。

public class ZipSystem : MonoBehaviour 
{
	private string m_zip_filepath;		// Zip ファイルパス
	private string m_output_filepath;	// Zip の解答したファイルの出力先
	private bool m_is_finish;			// UnPack終了フラグ
	private int m_error_num;				// エラー回数
	
	private System.DateTime start_time = System.DateTime.MinValue; // 解凍処理の開始時間
	private System.DateTime end_time   = System.DateTime.MinValue; // 解凍処理の終了時間
	
	/// <summary>
	/// StartCoroutine is called by string, so the coroutine method name must stay the same. The
	/// file counters are reset later, inside UnZipFiles.
	/// </summary>
	public void UnpackStart(string _filepath, string _output_path){
		m_is_finish = false;
		m_aborting = false;
		m_error_num = 0;
		
		m_zip_filepath = _filepath;
		m_output_filepath = _output_path;
		
		StartCoroutine("UnPackCoroutine");
	}
	
	/// <summary>
	/// The worker checks this flag before each entry and before each 4KB chunk. A file half written
	/// when it stops is closed and left on disk.
	/// </summary>
	public void Abort(){
		m_aborting = true;
	}
	
	public bool IsFinish(){
		return m_is_finish;
	}
	
	public int GetError(){
		return m_error_num;
	}

	public int GetCompleteFileNum(){
		return extracted_cnt;
	}
	
	public int GetAllFileNum(){
		return entry_cnt;
	}
	
	/// <summary>
	/// Progress counts finished files, truncated to a whole percent. For example, 3 of 8 gives
	/// (int)37.5 = 37. It returns 0 before counting and after an extraction error, since that error
	/// resets the counters.
	/// </summary>
	public int GetProgress(){
		if( this.GetAllFileNum() == 0 ){
			return 0;
		}
		
		int progress = (int)(this.GetCompleteFileNum() / (float)this.GetAllFileNum() * 100.0f);
		
		return progress;
	}

	private IEnumerator UnPackCoroutine(){
		Debug.Log ("Unpack Start!");
		this.start_time = System.DateTime.Now;
		this.end_time   = System.DateTime.Now;
		
		//------------------------------------
		// ファイルの解凍
		ExtractTarget = m_zip_filepath;
    	ExtractOutPath = m_output_filepath;
		
		Debug.Log ("input zip path->"+this.ExtractTarget);
		Debug.Log ("ExtractOutPath->"+this.ExtractOutPath);
		
		ThreadedAction extractAction = new ThreadedAction(ExtractZip);
        yield return StartCoroutine(extractAction.WaitForComplete());
		
		// 途中でアボート指定が来ていないか確認する。
		if( m_aborting || 0 < GetError() ){
			Debug.Log ("Unpack Abort!");		
			
			// アボートなら処理終了。
			m_is_finish = true;
			yield break;
		}
		Debug.Log ("Unpack Finish!");
		
		this.end_time   = System.DateTime.Now;
		
		Debug.Log(string.Format("Unpack Finish!  解凍処理時間={0} ", (this.end_time - this.start_time).TotalSeconds ) );
		
		
		// 解凍処理完了。
		// The check reads every file whole, so it too runs to its end on a worker thread.
		ThreadedAction chkAction = new ThreadedAction(() => { IEnumerator chk = UnPackChkCoroutine(); while (chk.MoveNext()) {} });
		// The lambda drives the iterator to its end on the thread. Its yield return null only
		// advances the iterator, and its yield break ends it.
		yield return StartCoroutine(chkAction.WaitForComplete());
	}
	
	/// <summary>
	/// Reopens the archive and rebuilds each file entry's output path the same way UnZipFiles does.
	/// Each entry counts as an error if the file is missing, cannot be opened, or has content whose
	/// CRC32 differs from the stored one. On abort it returns with m_is_finish true but leaves
	/// m_error_num as it was.
	/// </summary>
	private IEnumerator UnPackChkCoroutine(){
		ICSharpCode.SharpZipLib.Zip.ZipFile zf = null;
		
		int err_cnt = 0;
		
		try{
			//------------------------------------
			// ファイルの解凍
			string zip_file;
			
			zip_file = ExtractTarget;

	        //解凍したファイルを置くパスを取得
	        zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip_file);
			
	        foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry ze in zf) {
				// アボートしているか確認。
				if( m_aborting ){
					Debug.Log("UnPackChkCoroutine Aborting...");
					
					// アボートなら処理終了。
					m_is_finish = true;
					
					yield break;
				}
				
				if (ze.IsFile == true){
					string chk_filename = 
							this.ExtractOutPath.Replace(
								'/', 
								System.IO.Path.DirectorySeparatorChar).Replace(
								'\\', 
								System.IO.Path.DirectorySeparatorChar) 
							+ System.IO.Path.DirectorySeparatorChar 
							+ ze.Name.Replace(
								'/',  
								System.IO.Path.DirectorySeparatorChar).Replace(
								'\\', 
								System.IO.Path.DirectorySeparatorChar);
					
					if( System.IO.File.Exists(chk_filename) == false ){
						err_cnt++;
						Debug.LogError(string.Format ("展開されていないファイルがありました・・・\"{0}\"", chk_filename));
					}
					else{
						// ファイルが存在した場合は、ファイルを開いて解凍時のCRCと整合を確認する
						System.IO.FileStream stream = null;
						byte[] file_data = null;
						bool is_crc_error = false;
						
						try{
							stream = new System.IO.FileStream(chk_filename,System.IO.FileMode.Open);
							file_data = new byte[stream.Length];
							stream.Read(file_data,0,(int)stream.Length);
							
							// Entries with no stored CRC are only checked for existing and
							// opening.
							if( ze.HasCrc == true ){
								ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
								crc.Reset();
								crc.Update(file_data);
								if( crc.Value != ze.Crc ){
									is_crc_error = true;
								}
							}
							
						}
						finally{
							
							// If the FileStream constructor throws, this adds one error while the
							// exception goes on to the outer catch, which then sets the count to
							// 1.
							if( stream == null || is_crc_error == true ){
								// エラー終了
								err_cnt++;
								Debug.LogError("File Open Error : "+chk_filename);
							}
							
							if(stream != null){
								stream.Close();
							}
						}
					}
				}
			}
			
			// エラーがなかった
			{
				if( err_cnt <= 0 ){
					Debug.Log("全ファイルの展開に成功!!");
				}
			}
		}
		catch (System.Exception e){
			// Any exception replaces the whole count with 1.
			err_cnt = 1;
			Debug.Log ("######UnPackChkCoroutine ERR 01!!!!!!");
		}
		
		yield return null;
		
		// The count is only published after every entry has been checked.
		this.m_error_num = err_cnt;
		
		m_is_finish = true;
	}

	private void ExtractZip(){
        string zip_file;

        zip_file = ExtractTarget;
		
        UnZipFiles(zip_file, ExtractOutPath);
	}
	
	private bool m_aborting;
	
    private string ExtractTarget;
    private string ExtractOutPath;
    private string extracting_name;
    private int entry_cnt = 0;
    private int extracted_cnt = 0;
    /// <summary>
    /// Makes two passes. The first counts file entries through ZipFile so that GetProgress has a
    /// total. The second streams the entries through ZipInputStream and writes each one in 4KB
    /// chunks. Any exception sets m_error_num to 1 and zeroes both counters.
    /// </summary>
    private void UnZipFiles(string ZipFile, string DestFolder){
		ICSharpCode.SharpZipLib.Zip.ZipFile zf = null;
		
		{ 
			// まずは存在しているファイルほ確認する
			this.entry_cnt = 0;
			this.extracted_cnt  = 0;
			
			try{
		        zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(ZipFile);
				
		        foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry ze in zf) {
					// アボートしているか確認。
					if( m_aborting ){
						Debug.Log("UnZipFiles1 Aborting...");
						// An abort during counting returns without recording an error. The
						// coroutine then sees m_aborting.
						return;
					}
					
		            if (ze.IsFile == true){
						this.entry_cnt++;
					}
				}
			}
			catch (System.Exception e){
				this.entry_cnt = 0;
				this.extracted_cnt  = 0;
				this.m_error_num = 1;
				Debug.Log ("######UnZipFiles ERR 01!!!!!!");
				return;
			}
		}
		
		Debug.Log(string.Format("\"{0}\" zip file", ZipFile));
		
		//解凍したファイルを置くパスを取得
        string destFolderNorm = DestFolder.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar);

        using (System.IO.FileStream fs = new System.IO.FileStream(ZipFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fs))   // using で別に書くとエラーになるのでここに記載
        {
			try{
	            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = zis.GetNextEntry();
	            while (entry != null)
	            {
					// アボートしているか確認。
					if( m_aborting ){
						Debug.Log("UnZipFiles2 Aborting...");
						zis.Close();
						fs.Close();
						
						return;
					}
					
		            string destPath, destDir;

		            destPath = destFolderNorm + System.IO.Path.DirectorySeparatorChar + entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar);
					
					// 出力先フォルダの外を指すエントリは展開しない
					if( !IsInsideFolder(destFolderNorm, destPath) ){
						// The throw is caught below, so the error is recorded and no later entries
						// are extracted.
						throw new System.IO.IOException(string.Format("entry outside of output folder : \"{0}\"", entry.Name));
					}
					
					Debug.Log(string.Format("extract file ・・・\"{0}\" ", destPath));
		            // The parent folder is created even for directory entries, which are otherwise
		            // skipped.
		            destDir = System.IO.Path.GetDirectoryName(destPath);
		
		            //フォルダがなければ作る
		            System.IO.Directory.CreateDirectory(destDir);
		
		            if (entry.IsFile == false)
		            {
		                // ディレクトリがファイル名より先に記録されていた場合は無視
		            }
		            else
		            {
		                // ファイル出力
		                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.FileStream(destPath, System.IO.FileMode.Create));
		
		                int len = 1024 * 4;
		                byte[] buf = new byte[1024 * 4];   // 4KB
		
		                while (true)
		                {
							// アボートしているか確認。
							if( m_aborting ){
								Debug.Log("UnZipFiles3 Aborting...");
								bw.Close();
								zis.Close();
								fs.Close();
								
								return;
							}
							
		                    len = zis.Read(buf, 0, buf.Length);
		                    if (len > 0)
		                    {
		                        bw.Write(buf, 0, len);
		                    }
		                    else
		                    {
		                        break;
		                    }
						}
		                bw.Close();
		                bw = null;
		
		                if (entry.IsFile == true)
		                {
		                    // The count rises only after the file is closed, so a partly written
		                    // file never counts toward progress.
		                    this.extracted_cnt ++;
		                }
		            }

		            entry = zis.GetNextEntry();
				}
			}
			catch (System.Exception e){
				entry_cnt = 0;
				extracted_cnt  = 0;
				this.m_error_num = 1;
				Debug.Log ("######UnZipFiles ERR 02!!!!!!");
			}

            zis.Close();
			fs.Close();
		}
	}
	
	/// <summary>
	/// A separator is added before GetFullPath so that folder "out" does not match "out2\x". An
	/// entry like "../x" resolves above the folder and gives false. The comparison is ordinal, so
	/// it is case-sensitive.
	/// </summary>
	private static bool IsInsideFolder(string _folder, string _path){
		string baseFull = System.IO.Path.GetFullPath(_folder + System.IO.Path.DirectorySeparatorChar);
		string full = System.IO.Path.GetFullPath(_path);
		return full.StartsWith(baseFull, System.StringComparison.Ordinal);
	}
	
	/// <summary>
	/// The thread starts in the constructor, and _isDone turns true only after the action returns.
	/// WaitForComplete yields null once per frame until then.
	/// </summary>
	private class ThreadedAction { 
        private bool _isDone = false;
         
        public ThreadedAction(System.Action action)
        { 
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                    if (action != null)
                        action();
                    _isDone = true;
            });
            thread.Start();
        }
         
        public IEnumerator WaitForComplete() { 
            while (!_isDone)
                yield return null; 
        } 
    } 
}
