using System;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Corte (apertura y cierre) de un turno en un área de inventario. Los campos sólo se llenan
    /// dentro de este ensamblado (AreaService.FillCorte); fuera sólo se leen.
    /// </summary>
    public class CorteInfo
    {
        #region Miembros de clase
        internal Guid _IdCorte;
        internal int _IdArea;
        internal int _IdTurno;
        internal string _Turno;
        internal DateTimeOffset _FechaApertura;
        internal DateTimeOffset _FechaCierre;
        internal int _IdUsuarioApertura;
        internal int _IdUsuarioCierre;
        #endregion

        #region Propiedades
        public Guid IdCorte { get { return _IdCorte; } }
        public int IdArea { get { return _IdArea; } }
        public int IdTurno { get { return _IdTurno; } }
        public string Turno { get { return _Turno; } }
        public DateTimeOffset FechaApertura { get { return _FechaApertura; } }
        public DateTimeOffset FechaCierre { get { return _FechaCierre; } }
        public int IdUsuarioApertura { get { return _IdUsuarioApertura; } }
        public int IdUsuarioCierre { get { return _IdUsuarioCierre; } }
        #endregion
    }
}
