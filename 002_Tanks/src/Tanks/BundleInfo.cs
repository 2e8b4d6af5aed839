/*
 * Describes one downloadable content bundle: its id, name, version, hash and download URL. It also
 * records when the bundle must be loaded. The load moment is fixed at construction and can be read
 * only through the two Is methods, never set again.
 */
namespace Tanks
{
	/// <summary>
	/// Информация о бандле.
	/// </summary>
    public class BundleInfo
    {
        /// <summary>
        /// No query method covers LoadForMap. A bundle of that type answers false to both
        /// IsLoadOnLogin and IsLoadOnAppStart.
        /// </summary>
        public enum LoadType
        {
            /// <summary>
            /// Между какими картами грузится
            /// Пример: моды в окне хангара
            /// </summary>
            LoadForMap,
            
            /// <summary>
            /// Загружается при входе в аккаунт
            /// </summary>
            LoadOnLogin,

            /// <summary>
            /// Загружается при старте игры
            /// </summary>
            LoadOnAppStart
        }

        public const string LOAD_ON_APP_START_PREFIX = "LoadOnAppStart_";
        
        /// <summary>
        /// ID бандла.
        /// </summary>
        public int id;
        
        /// <summary>
        /// Имя бандла.
        /// </summary>
        public string name;
        
        /// <summary>
        /// Версия бандла.
        /// </summary>
        public int version;
        
        /// <summary>
        /// Хэшкод бандла.
        /// </summary>
        public int hash;
        
        /// <summary>
        /// Ссылка по которой можно загрузить данный бандл.
        /// </summary>
        public string url;

        /// <summary>
        /// Тип бандла.
        /// </summary>
        private readonly LoadType loadType;

        /// <summary>
        /// A loadType left out defaults to LoadOnLogin, so a caller must pass the type explicitly
        /// for a per-map or app-start bundle.
        /// </summary>
        public BundleInfo(int id, string name, int version, int hash, string url, LoadType loadType = LoadType.LoadOnLogin)
        {
            this.id = id;
            this.name = name;
            this.version = version;
            this.hash = hash;
            this.url = url;
            this.loadType = loadType;
        }

        /// <summary>
        /// Грузится ли данный бандл при входе в игру.
        /// </summary>
        public bool IsLoadOnLogin()
        {
            // The two checks compare against one stored value, so at most one of them returns
            // true.
            return this.loadType == LoadType.LoadOnLogin;
        }

        /// <summary>
        /// Грузится ли данный бандл при старте игры.
        /// </summary>
        public bool IsLoadOnAppStart()
        {
            return this.loadType == LoadType.LoadOnAppStart;
        }
    }
}
