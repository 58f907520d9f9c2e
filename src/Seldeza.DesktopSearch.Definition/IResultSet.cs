/*
 * Contract for a forward-reading cursor over search results, opened with query text and ranking.
 */
namespace Seldeza.DesktopSearch.Definition
{
    public interface IResultSet
    {
        int Count { get; }
        int Position { get; }
        bool IsEof();
        bool MoveForwardTo(int position);
        IResultItem MoveNext();
        void Open(int key, string searchString, Ranking rankingType);
        void Seek(int position);
    }
}
