/*
 * Contracts for a set of operation guide entries, each with a read-only reactive key name and
 * description.
 */
using System.Collections.Generic;
using UniRx;

public interface IOperationGuide
{
    IEnumerable<IOperationGuideItem> GuideItems { get; }
}

public interface IOperationGuideItem
{
    IReadOnlyReactiveProperty<string> KeyName { get; }
    IReadOnlyReactiveProperty<string> Description { get; }
}
