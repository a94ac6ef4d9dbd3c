using System;

namespace TELTATRO.CoreKit {
	/// <summary>A subject category of term pairs; Guid.Empty stands for "no category".</summary>
	public interface ITranslationCategory : IComparable<ITranslationCategory>, IEquatable<ITranslationCategory> {
		Guid Id { get; set; }
		string Name { get; set; }
		string Description { get; set; }
	}
}
