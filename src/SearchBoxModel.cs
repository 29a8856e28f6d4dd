/*
 * Holds the current search text and notifies listeners each time it is assigned.
 */
using System;

public class SearchBoxModel
{
    private string _searchPattern;

    public event Action SearchPatternChanged = delegate {};

    public SearchBoxModel() {}

    public string SearchPattern
    {
        get { return _searchPattern; }
        set
        {
            _searchPattern = value;
            SearchPatternChanged();
        }
    }
}
