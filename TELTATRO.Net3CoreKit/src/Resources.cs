/*
 * Public class whose only member is an empty parameterless constructor.
 */
namespace TELTATRO.Net3CoreKit {
    public class Resources  {

        #region Constructor

        public Resources() {

        }
        #endregion Constructor
    }
}
