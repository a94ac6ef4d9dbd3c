namespace TELTATRO.CoreKit.Persistence {
	/// <summary>A source of term translations that a suggestion may be improved with.</summary>
	public interface IDictionaryController {
	}
}
