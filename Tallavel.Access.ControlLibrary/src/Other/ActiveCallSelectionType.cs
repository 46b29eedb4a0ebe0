namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>Which of the two calls of the active call area is selected (source or target of a transfer).</summary>
    public enum ActiveCallSelectionType
    {
        None,
        NoCall,
        Source,
        SourceCall,
        Target,
        TargetCall
    }
}
