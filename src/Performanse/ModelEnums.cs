/*
 * In each enum the first member, nedefinisan, has value 0 and is the default.
 */
using SolviTec.Annotations;

namespace SolviTec.Performanse
{
    public enum PTipoviAktivnosti { nedefinisan , ulaz, izlaz, popis }

    public enum PTipoviTerminala { nedefinisan, stanica, mobilni }
}
