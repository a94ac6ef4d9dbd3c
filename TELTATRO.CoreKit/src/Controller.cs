namespace TELTATRO.CoreKit {
	/// <summary>
	/// Base of the classes that carry out a job apart from the user interface; they report
	/// through their ExecContext.
	/// </summary>
	public class Controller {
		ExecContext mExecContext;

		public virtual ExecContext ExecContext {
			get {
				if (mExecContext == null)
					mExecContext = new ExecContext();
				return mExecContext;
			}
			set { mExecContext = value; }
		}
	}
}
