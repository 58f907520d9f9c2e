/*
 * Orderings a search can request: by relevance or by recency.
 */
namespace Seldeza.DesktopSearch.Definition
{
	public enum Ranking
	{
		Relevance,
		Recency
	}
}
