/*
 * Builds a one-line description of the running program. ToStrMain fills six strings: the entry
 * executable's name, its folder, the file version of the assembly holding this code, the runtime
 * version it was built against, the runtime version in use, and the process bitness. ToStr joins
 * all but the folder, for example "app.exe ver.F (Compiled ver.C/Run ver.R{(Win64)})", where F, C
 * and R are the values read.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;  
  
namespace jp.dip.rocketeer.Common  
{  
    public class GetVersion
    {
        public static string ToStr()
        {
            string iStr = "";
            string[] iStrs = ToStrMain();

            iStr =iStrs[0]      //EXE名
                 + " ver.";     //ver.
            iStr +=iStrs[2];    //EXEファイル バージョン 
            iStr += " (Compiled ver.";//ver.(Compiled ver.
            iStr +=  iStrs[3];  //コンパイル時のC#バージョン
            iStr += "/Run ver.";///Run ver.
            iStr += iStrs[4];   //実行時の.NETバージョン   
            iStr += "{";   	    //{
			iStr += iStrs[5];   //Win32or64bit
			iStr += "})";   	//})
            return iStr;
        }

        public static string[] ToStrMain()  
        {  
            string[] iStrs = new string[6];
            for (int i = 0; i < iStrs.Length; i++)
            {
                iStrs[i] = "";
            }
            // アセンブリの構成情報を取得する  
            System.Diagnostics.FileVersionInfo iFileInfo =
                FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
  
            // EntryAssemblyの取得  
            System.Reflection.Assembly oAsm = System.Reflection.Assembly.GetEntryAssembly();  
            string iThisApp=oAsm.Location;//実行プログラムのパス
  
            // Splits on backslashes only. For "C:\tools\app.exe" the parts are C:, tools and
            // app.exe. Slot 0 gets app.exe, and blanking the last part before joining leaves slot
            // 1 as "C:\tools\", with a trailing separator.
            string[] iParts = iThisApp.Split(new char[] { '\\' });
            //実行しているEXE名(先頭)
            iStrs[0]=iParts[iParts.Length - 1];
            //実行しているEXEファイル のあるカレントフォルダ
            iParts[iParts.Length - 1] = "";
            iStrs[1]=string.Join("\\", iParts);
            // アセンブリの構成情報から[ファイル バージョン]を取り出して表示  
            iStrs[2] = iFileInfo.FileVersion;  

  
            // コンパイル時の.NETのバージョンを取り出して表示  
            iStrs[3] = Assembly.GetExecutingAssembly().ImageRuntimeVersion;
  
            // 実行時の.NETのバージョンを取り出して表示  
            iStrs[4] = RuntimeEnvironment.GetSystemVersion();  
  
            //Win32or64bit
            if(IntPtr.Size == 4)
            {
			    // Pointer size is 4 bytes in a 32-bit process and 8 in a 64-bit one; any other
			    // size is shown as its number.
			    iStrs[5]="(Win32)";
			}else if(IntPtr.Size == 8)
			{
			    iStrs[5]="(Win64)";
			}else{
				iStrs[5]="(IntPtr.Size="+ IntPtr.Size.ToString() +")";
			}
            return iStrs;
        }  
    }  
}
