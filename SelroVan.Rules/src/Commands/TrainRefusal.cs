namespace SelroVan.Rules.Commands;

/// <summary>Why a TRAIN is refused (<see cref="TrainVerb.CanTrainNow"/>); None when it is not.</summary>
public enum TrainRefusal
{
    None = 0,
    /// <summary>No trainer here, or the trainee is not a player.</summary>
    NotHere = 1,
    /// <summary>No target was named.</summary>
    NothingChosen = 2,
    /// <summary>The stat is at its trainable ceiling.</summary>
    AlreadyMaximum = 3,
    /// <summary>No training session left.</summary>
    NoSessions = 4,
}
