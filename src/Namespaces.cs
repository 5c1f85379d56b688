// Namespaces that files of src name in a using line and that hold nothing they use.
namespace VelnoZa.Views { }
namespace VelnoZa.Telas { }
namespace VelnoZa.Services { }
namespace VelnoZa.Helpers { }
namespace VelnoZa.Repositorio { }
namespace VelnoZa.Util { }
namespace VelnoZa.InputKit.Popups { }
namespace VelnoZa.DatabaseSqlite { }
namespace VelnoZa.Classes_Auxiliares { }
namespace VelnoZa.Appweb.Administrador.Mobile { }
namespace VelnoZa.Appweb_Views.Administrador.Mobile { }
namespace VelnoZa.Appweb_Views.Alertas.Mobile { }
namespace VelnoZa.Service
{
    static class DadosTodas { }
}
