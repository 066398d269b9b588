namespace sTFTPnetGUI.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("sTFTPnetGUI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Load に類似した値を取得します。
        /// </summary>
        internal static string ButtonTextLoad {
            get {
                return ResourceManager.GetString("ButtonTextLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Stop に類似した値を取得します。
        /// </summary>
        internal static string ButtonTextStop {
            get {
                return ResourceManager.GetString("ButtonTextStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバーを起動／終了 に類似した値を取得します。
        /// </summary>
        internal static string ButtonTooltip {
            get {
                return ResourceManager.GetString("ButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   CommPort に類似した値を取得します。
        /// </summary>
        internal static string CommPortText {
            get {
                return ResourceManager.GetString("CommPortText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバから送られてきたパケットを受信するポートのうち、
        ///1111以降で未使用ポートを設定してください。
        ///
        ///例）ディレクトリリストを取得する際
        ///　　 LISTを送信　サーバと通常通信するポート(Server Port)：サーバ69
        ///　　　　　　　　 LISTの送信元ポート(Comm Port)      ：クライアント（1111以降で未使用） に類似した値を取得します。
        /// </summary>
        internal static string CommPortTooltip {
            get {
                return ResourceManager.GetString("CommPortTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Exit に類似した値を取得します。
        /// </summary>
        internal static string ExitText {
            get {
                return ResourceManager.GetString("ExitText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プログラムを終了する に類似した値を取得します。
        /// </summary>
        internal static string ExitTooltip {
            get {
                return ResourceManager.GetString("ExitTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   送受信ログ表示に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string logTooltip {
            get {
                return ResourceManager.GetString("logTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ... に類似した値を取得します。
        /// </summary>
        internal static string RootPathButtonText {
            get {
                return ResourceManager.GetString("RootPathButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバの実行フォルダを選択してください。 に類似した値を取得します。
        /// </summary>
        internal static string RootPathDialogDescription {
            get {
                return ResourceManager.GetString("RootPathDialogDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   RootPath に類似した値を取得します。
        /// </summary>
        internal static string RootPathText {
            get {
                return ResourceManager.GetString("RootPathText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   このプログラムを動かすPCのフォルダの絶対パス
        ///（サーバに存在して欲しいファイルは先に配置しておくこと）
        ///
        ///例）送信ファイルが置いてある場所 に類似した値を取得します。
        /// </summary>
        internal static string RootPathTooltip {
            get {
                return ResourceManager.GetString("RootPathTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   = に類似した値を取得します。
        /// </summary>
        internal static string SameCheckText {
            get {
                return ResourceManager.GetString("SameCheckText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Server Portと同じ番号をComm Portにも入力する に類似した値を取得します。
        /// </summary>
        internal static string SameCheckTooltip {
            get {
                return ResourceManager.GetString("SameCheckTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   127.0.0.1 に類似した値を取得します。
        /// </summary>
        internal static string ServerDefault {
            get {
                return ResourceManager.GetString("ServerDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Server に類似した値を取得します。
        /// </summary>
        internal static string ServerText {
            get {
                return ResourceManager.GetString("ServerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバのIPアドレス
        ///（同一のPCなら127.0.0.1を,ネットワーク上のPCなら500.500.500.得られた値を記入してください）に類似した値を取得します。
        /// </summary>
        internal static string ServerTooltip {
            get {
                return ResourceManager.GetString("ServerTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Timeout(sec) に類似した値を取得します。
        /// </summary>
        internal static string TimeoutText {
            get {
                return ResourceManager.GetString("TimeoutText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   送信した後、一定時間以内に受信を終了しない場合、通信を終了するまでの時間を設定してください。
        ///
        ///DATAの送受信の無通信時間 に類似した値を取得します。
        /// </summary>
        internal static string TimeoutTooltip {
            get {
                return ResourceManager.GetString("TimeoutTooltip", resourceCulture);
            }
        }
    }
}
