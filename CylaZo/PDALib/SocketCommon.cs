namespace PDALib
{
   public enum DeviceType {
      CLIENT = 0,
      SERVER = 1,
   }

   /// <summary>
   /// Every member has an explicit number, so reordering the list leaves the values unchanged;
   /// default(FrameType) is NONE.
   /// </summary>
   public enum FrameType {
      NONE  = 0,
      FRLSN = 1,   // 画面定義ID取得要求の送信（クライアント側からの送信）
      FRLSV = 2,   // 画面定義ID取得要求の受信（サーバー側での受信）
      FRRVA = 3,   // 画面定義ID取得応答の送信（サーバー側からの送信）
      FRRST = 4,   // 画面定義ID取得応答の受信 [Value]（クライアント側での受信）
      FRRTB = 5,   // 画面定義ID取得応答の受信 [TextBox]（クライアント側での受信）
      FRRCM = 6,   // 画面定義ID取得応答 Json文字列（クライアント側での受信）
      FRACK = 7,   // 画面定義ID取得応答受信の通知
      FRFCK = 8,   // 画面定義ファイルの存在確認（クライアント側からの送信）
      FRNCK = 9,   // 画面定義ファイルの存在確認（サーバ側からの受信）
      FRNRG = 10,  // 画面定義ファイルの登録依頼
      FRGVA = 11,  // 画面定義ファイル要求の送信 [Value]（クライアント側からの送信）
      FRGST = 12,  // 画面定義ファイル要求の送信 [TextBox]（クライアント側からの送信）
      FRGTB = 13,  // 画面定義ファイル要求の送信 [Picker]（クライアント側からの送信）
      FRSVA = 14,  // 画面定義ファイル送信 [Value]（サーバ側からの送信）
      FRSST = 15,  // 画面定義ファイル送信 [TextBox]（サーバ側からの送信）
      FRSTB = 16,  // 画面定義ファイル送信 [Picker]（サーバ側からの送信）
      FRESV = 17,  // 画面定義ファイル送信の終了通知
      FRECM = 18,  // 画面定義ファイル終了送信 Json文字列
      FRCHK = 19,  // データ受信チェック
      FRMSG = 20,  // 文字列送信
      FRDFP = 21,  // 定義ファイルリストの要求
      FRLFP = 22,  // 定義ファイルリストの送信
      FRSFP = 23,  // 定義ファイルの要求
      FRGSN = 24,  // 定義ファイル単位の送信
   }

   /// <summary>
   /// CONNECTED is the DataConnection.ConnectionStatus of a running connection.
   /// </summary>
   public enum InitSearchStatus {
      CONNECTED = 1,
   }

   /// <summary>
   /// NORMAL is zero, so an unset StatusType reads as NORMAL.
   /// </summary>
   public enum StatusType {
      NORMAL = 0,
      FULL = 1,
      UNREG = 2,
   }
}
