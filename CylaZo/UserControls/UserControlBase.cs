using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Timers;

namespace CylaZo.UserControls
{
   /// <summary>
   /// Values are numbered implicitly, so inserting or reordering a member shifts the numbers of
   /// every member after it.
   /// </summary>
   public enum VarType {
      NORMAL,              // normal text (right justified)
      CLOCK_UTC,           // clock display
      CLOCK_SEC,           // clock display
      ANGLE,               // nav display
      BAR_H,               // horizontal bar display
      BAR_V,               // vertical bar display
      DOUBLE,              // double normal text
      DBL_CLOCK_UTC,       // double clock display
      DBL_CLOCK_SEC,       // double clock display
      HISTOGRAM,           // histogram display
      WIND_PLOT,           // wind plot display

      SELECT,              // multi-select display
      UPDOWN,              // up-down count display
      ACTION,              // button: user action
      PING,                // button: ping
      TEXT,                // text (left justified)
      SET_VALUE,           // entry: set java variable
      SET_TEXT,            // entry: set java variable
      ALARM,               // alarm display
      DBL_ALARM,           // alarm display
      SHELL,               // shell command
      ARTIFICIAL_HORIZON,  // artificial horizon
   }

   /// <summary>
   /// Numbered implicitly from REAL = 0, so reordering changes the stored numbers.
   /// </summary>
   public enum ValueType {
      REAL,
      INTEGER,
      UNSIGNED_INT,
      TEXT
   }

   /// <summary>
   /// NONE is zero, so an uninitialized FrameShape means no frame.
   /// </summary>
   public enum FrameShape
   {
      /// <summary>
      /// The default of this enum, and the value with no frame drawn.
      /// </summary>
      NONE = 0,     // 枠なし
      RECTANGLE,    // 長方形（横長）
      SQUARE,       // 正方形
      CIRCLE        // 円形（内接する正方形）
   }
}
