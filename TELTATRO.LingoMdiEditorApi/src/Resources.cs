/*
 * Declares a public class whose only member is an empty public constructor.
 */
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  public class Resources {

    public Resources() {
    }

  } // class
} // ns
