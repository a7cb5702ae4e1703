/*
 * Covariant factory of T, usable wherever a factory of a base type is expected.
 */
namespace EVVIVIO.Recorder
{
    public interface IAbstractFactory<out T>
    {
        T Create();
    }
}
