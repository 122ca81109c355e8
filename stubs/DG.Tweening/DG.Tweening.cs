// Stand-in for the DOTween package: the game only imports its namespace.
namespace DG.Tweening
{
}
