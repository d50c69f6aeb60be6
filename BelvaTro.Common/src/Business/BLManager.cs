/*
 * Process-wide singleton that finds and creates business-logic classes by reflection and also acts
 * as a small dependency-injection container. Initialize must run once before GetBusinessManager or
 * Resolve will work. Through EvaluateAssembly it registers every exported base-assembly type whose
 * direct base class is BaseBL. Each such type is mapped to an assignable type from the custom
 * assembly when one exists, otherwise to itself. GetBusinessManager searches the custom assembly
 * and then the base assemblies, caching each hit per requested type in availableBL. Resolve builds
 * objects from the RegisteredType list, filling constructor parameters and writable properties
 * with other registered types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using BelvaTro.Common.Logging;

namespace BelvaTro.Common.Business
{
    public class BLManager
    {
        #region Проперти
        /// <summary>
        /// Copied into the lingua field of each object that GetBusinessManager returns.
        /// </summary>
        public int Lingua { get; set; }
        /// <summary>
        /// Guards the check-then-add on availableBL inside LoadBusinessLogic, so two callers cannot
        /// both try to add the same key.
        /// </summary>
        private object thisLock = new object();
        /// <summary>
        /// Set only after EvaluateAssembly finishes, so an exception there leaves it false.
        /// Registrations made before the failure stay in RegisteredType, so calling Initialize
        /// again can hit RegisteredTypeException.
        /// </summary>
        public bool Inizialized { get; private set; }
        #endregion
        #region Конструктор
        #region Dichiarazione
        /// <summary>
        /// Created eagerly; with the constructor private, GetInstance is the only way to reach it.
        /// </summary>
        private static readonly BLManager singleton = new BLManager();
        #endregion

        private string applicationName = "";
        private string whsCode = "";

        /// <summary>
        /// Registration list used by Register and Resolve; Register refuses a second entry for the
        /// same base type.
        /// </summary>
        private List<ImpAssembly> RegisteredType = new List<ImpAssembly>();
        /// <summary>
        /// Cache of GetBusinessManager lookups, keyed by requested type. Each entry holds the
        /// implementing type and the assembly file it came from.
        /// </summary>
        private Dictionary<System.Type, ImpAssembly> availableBL = new Dictionary<System.Type, ImpAssembly>();

        private string impassembly = "";        // Custom Assembly caricata prima di tutte
        private string[] baseassemblyname;      // Prima Assembly di default caricata
        private BLManager()
        {
            Inizialized = false;
        }
        #endregion
        #region Метод инициализации
        /// <summary>
        /// A second call throws even if the arguments differ. applicationName and whsCode are only
        /// stored here.
        /// </summary>
        public void Initialize(string[] baseAssemblyName, string applicationName, string whsCode)
        {
            if (Inizialized)
                throw new Exception("Il metodo 'Initialize' è stato già eseguito");
            this.baseassemblyname = baseAssemblyName;
            this.applicationName = applicationName;
            this.whsCode = whsCode;

            // Registrations happen before the manager counts as initialized. A custom assembly
            // takes part only if SetCustomAssembly was called before this point.
            EvaluateAssembly();
            Inizialized = true;
        }
        #endregion
        #region Метод работы с assemblyPath
        /// <summary>
        /// A path that does not exist is ignored, because both lookups check File.Exists first.
        /// Setting it after Initialize affects later GetBusinessManager lookups for types not yet
        /// cached, but not the registrations EvaluateAssembly already made.
        /// </summary>
        public void SetCustomAssembly(string assemblyPath)
        {
            impassembly = assemblyPath;
        }
        #endregion

        public static BLManager GetInstance()
        {
            return singleton;
        }

        /// <summary>
        /// Every call goes through LoadBusinessLogic, and it throws when that returns null instead
        /// of handing null back.
        /// </summary>
        public T GetBusinessManager<T>() where T : BaseBL
        {
            if (!Inizialized)
                throw new Exception("Impossibile utilizzare l'oggetto prima dell'inizializzazione");
            T BusinessManager;
            BusinessManager = default(T);
            // estrazione encapsulation (lettura file) e reflection (generazione instanza T)
            BusinessManager = (T)(LoadBusinessLogic(typeof(T)));
            if (BusinessManager == null)
            {
                throw new Exception("Impossibile trovare implementazione per la classe " + typeof(T).ToString());
            }
            BusinessManager.lingua = Lingua;
            return BusinessManager;
        }

        #region Работа с BusinessLogic
        /// <summary>
        /// Search order is the custom assembly first, then each base assembly in array order. The
        /// base search stops at the first assembly whose GetImplements result contains the
        /// requested type itself. The first entry of the resulting list is cached with its assembly
        /// file and instantiated. When the final list is empty, null is returned and nothing is
        /// cached, so the file search repeats on the next call.
        /// </summary>
        private BaseBL LoadBusinessLogic(Type type)
        {
            lock (thisLock)
            {
                BaseBL BusinessLogic = null;
                if (availableBL.ContainsKey(type))
                {
                    BusinessLogic = (BaseBL)ReflectionUtils.GetNewInstance(availableBL[type].AssemblyFile, availableBL[type].ImplementedeBL);
                }
                else
                {
                    List<Type> implementedbl = new List<Type>();
                    string implementedassembly = "";
                    // An empty or missing custom path falls straight through to the base
                    // assemblies.
                    if (File.Exists(impassembly))
                    {
                        implementedbl = ReflectionUtils.GetImplements(type, impassembly);
                        implementedassembly = impassembly;
                    }
                    if (implementedbl.Count == 0)
                    {
                        foreach (string assemblyname in baseassemblyname)
                        {
                            if (File.Exists(assemblyname))
                            {
                                implementedbl = ReflectionUtils.GetImplements(type, assemblyname);
                                // A base assembly is chosen only when its result includes the
                                // requested type itself, not merely a subclass of it.
                                if (implementedbl.Contains(type))
                                {
                                    implementedassembly = assemblyname;
                                    break;
                                }
                            }
                        }
                    }
                    if (implementedbl.Count > 0)
                    {
                        ImpAssembly newImpAssembly = new ImpAssembly(type, implementedbl[0], implementedassembly);
                        availableBL.Add(type, newImpAssembly);
                        BusinessLogic = (BaseBL)ReflectionUtils.GetNewInstance(implementedassembly, implementedbl[0]);
                    }
                }
                return BusinessLogic;
            }
        }
        /// <summary>
        /// Custom-assembly exported types are the candidates and base-assembly exported types are
        /// the targets. Example: base type BaseX : BaseBL with custom type CustomX : BaseX
        /// registers BaseX implemented by CustomX. Without a match, BaseX is registered as itself.
        /// </summary>
        private void EvaluateAssembly()
        {
            List<Type> Implements = new List<Type>();
            List<Type> Implementeds = new List<Type>();
            try
            {
                // устанавливаем assembly для impassembly для того, чтобы она могла перехватить функции
                if (File.Exists(impassembly))
                {
                    Assembly assbl = ReflectionUtils.LoadAssembly(impassembly);
                    Implements = assbl.ExportedTypes.ToList();
                }
                // устанвливаем baseassembly
                foreach (string assemblyname in baseassemblyname)
                {
                    if (File.Exists(assemblyname))
                    {
                        Assembly assbl = ReflectionUtils.LoadAssembly(assemblyname);
                        // сохраняем Type текущей Assembly(baseassembly) указанные в тэгах ExportedTypes
                        Implementeds.AddRange(assbl.ExportedTypes.ToList());
                    }
                }

                //Выбираем только те Type, которые наследует BaseBL
                Implementeds = Implementeds.Where(lb => lb.BaseType != null && lb.BaseType.Equals(typeof(BaseBL))).ToList();
                // The filter above keeps only types whose immediate base is BaseBL, so a type two
                // levels below BaseBL is never registered here.
                foreach (Type IneBl in Implementeds)
                {
                    // определяем assmeblies для дочернего baseassemblies
                    ImpAssembly imp = null;
                    // If several add-on types match, only the first one is registered for the
                    // base type.
                    foreach (Type ImpBl in Implements)
                    {
                        // и если в дочернем assembly существует этот класс, то запускаем его
                        if (IneBl.IsAssignableFrom(ImpBl))
                        {
                            // Register throws RegisteredTypeException when this base type already
                            // has an entry, which aborts the whole evaluation.
                            imp = Register(IneBl).ImplementedBy(ImpBl);
                            break;
                        }
                    }
                    // иначе запускаем тот класс, который находится в текущей baseassembly
                    if (imp == null)
                        imp = Register(IneBl).ImplementedByItSelf();

                    // Records the writable properties of the base type, not of the implementing
                    // type, for Resolve to fill later.
                    imp.PropertiesAutowired();
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Every loader exception is logged on its own. The rethrow then propagates out of
                // Initialize, which leaves Inizialized false.
                foreach (Exception relod in ex.LoaderExceptions)
                {
                    BelvaTro.Common.Logging.Logger.Error(relod);
                }
                throw ex;
            }
        }
        #endregion

        #region Gestione delle interfacce
        /// <summary>
        /// Imposta l'interfaccia utilizzatata en autowired
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public ImpAssembly Register<T>()
        {
            // Public entry point for adding registrations, to be chained with one of the
            // ImplementedBy methods. Resolve still requires Initialize to have run.
            return Register(typeof(T));
        }
        /// <summary>
        /// Imposta l'interfaccia utilizzatata en autowired
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private ImpAssembly Register(Type type)
        {
            // The new entry starts with no implementing type and no constructors; one of the
            // ImplementedBy methods must fill them before Resolve can use it.
            if (RegisteredType.Where(w => w.BaseType.Equals(type)).FirstOrDefault() != null)
            {
                throw new RegisteredTypeException("Il tipo " + type.ToString() + " è già stato registrato");
            }
            ImpAssembly retType = new ImpAssembly(type, null, "");
            RegisteredType.Add(retType);
            return retType;

        }
        /// <summary>
        /// Recupera l'implementazione (istanza) del tipo selezionato
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Resolve<T>()
        {
            if (!Inizialized)
                throw new Exception("Impossibile utilizzare l'oggetto prima dell'inizializzazione");
            // Matches the registration for T exactly, with no base-class or interface fallback,
            // and throws NotImplementedException when there is none.
            Type basetype = typeof(T);
            ImpAssembly imp = RegisteredType.FirstOrDefault(ex => ex.BaseType.Equals(basetype));
            if (imp == null)
                throw new NotImplementedException();

            // An entry made through ImplementedByInstance hands back that same object on every
            // call, skipping construction and property injection.
            if (imp.SingletonInstance != null)
                return (T)imp.SingletonInstance;

            //verifico se esiste un costruttore con parametri
            List<object> paramInstance = new List<object>();
            // The first constructor whose parameter types are all registered is used; if none
            // fits, no arguments are passed.
            foreach (ConstructorInfo currcostr in imp.Constructors)
            {
                // Constructors are tried in the order GetConstructors returned them. Example: for
                // a constructor (IFoo a, int n) with only IFoo registered, one argument is
                // collected against two parameters, so the list is cleared and the next
                // constructor is tried. A parameterless constructor matches with zero arguments.
                ParameterInfo[] Parameters = currcostr.GetParameters();
                foreach (ParameterInfo typeinfo in Parameters)
                {
                    ImpAssembly impparam = RegisteredType.FirstOrDefault(ex => ex.BaseType.Equals(typeinfo.ParameterType));
                    if (impparam != null)
                    {
                        // Dependencies are created with GetNewInstance directly, not through
                        // Resolve, so their own constructor arguments and properties are not
                        // injected. Instances built for a constructor that is then rejected are
                        // discarded.
                        if (impparam.SingletonInstance != null)
                            paramInstance.Add(impparam.SingletonInstance);
                        else
                            paramInstance.Add(ReflectionUtils.GetNewInstance(impparam.ImplementedeBL));
                    }
                }
                if (paramInstance.Count == Parameters.Length)
                    break;
                paramInstance.Clear();
            }
            // creo un'istanza con questi parametri
            T Newobj = (T)ReflectionUtils.GetNewInstance(imp.ImplementedeBL, paramInstance.ToArray());

            // та ок, в RegisteredType те типы, которые нам необходимо проинициализировать
            foreach (KeyValuePair<string, Type> item in imp.MappedProperties)
            {
                // Each property recorded by PropertiesAutowired whose type is registered gets
                // assigned, overwriting what the constructor set. Properties of unregistered types
                // are left alone. The dictionary is empty unless PropertiesAutowired was called on
                // this entry.
                ImpAssembly impprop = RegisteredType.FirstOrDefault(ex => ex.BaseType.Equals(item.Value));

                if (impprop != null)
                {
                    if (impprop.SingletonInstance != null)
                        ReflectionUtils.SetProperty(Newobj, item.Key, impprop.SingletonInstance);
                    else
                        ReflectionUtils.SetProperty(Newobj, item.Key, ReflectionUtils.GetNewInstance(impprop.ImplementedeBL));
                }
            }

            return Newobj;
        }
        /// <summary>
        /// Registration record used by both paths: the GetBusinessManager cache relies on the three
        /// constructor values, while Register and Resolve rely on ImplementedBy setting the
        /// implementing type and its constructors.
        /// </summary>
        public class ImpAssembly
        {
            internal Type BaseType { get; private set; }
            internal Type ImplementedeBL { get; private set; }
            internal string AssemblyFile { get; private set; }
            internal ConstructorInfo[] Constructors { get; private set; }
            internal object SingletonInstance { get; private set; }
            /// <summary>
            /// Rejects a non-class type. For a class base, the type must be the base itself or a
            /// subclass of it. For an interface base, the type must implement the interface,
            /// directly or through inheritance. Any other failure throws NotImplementedException.
            /// </summary>
            internal ImpAssembly ImplementedBy(Type type)
            {
                if (!type.IsClass)
                    throw new NotSupportedException();
                if (this.BaseType.IsClass)
                {
                    if (!type.Equals(this.BaseType) && !type.IsSubclassOf(this.BaseType))
                        throw new NotImplementedException();
                }

                if (this.BaseType.IsInterface)
                {
                    Type[] InterfaceType = type.GetInterfaces();
                    if (!InterfaceType.Contains(this.BaseType))
                        throw new NotImplementedException();
                }
                // Only public instance constructors are captured, and these are the only ones
                // Resolve can choose from.
                Constructors = type.GetConstructors();
                this.ImplementedeBL = type;
                return this;
            }
            /// <summary>
            /// Maps property name to property type; filled by PropertiesAutowired and read by
            /// Resolve.
            /// </summary>
            internal Dictionary<string, Type> MappedProperties = new Dictionary<string, Type>();
            public ImpAssembly(Type baseType, Type implementedbl, string assemblyfile)
            {
                this.BaseType = baseType;
                this.ImplementedeBL = implementedbl;
                this.AssemblyFile = assemblyfile;
            }
            /// <summary>
            /// Makes Resolve return this object for the base type and inject it wherever the base
            /// type appears as a constructor parameter or property.
            /// </summary>
            public ImpAssembly ImplementedByInstance(object instance)
            {
                this.SingletonInstance = instance;
                return ImplementedBy(instance.GetType());
            }
            /// <summary>
            /// The base type must itself be a class to pass the check in ImplementedBy.
            /// </summary>
            public ImpAssembly ImplementedByItSelf()
            {
                return ImplementedBy(BaseType);
            }

            public ImpAssembly ImplementedBy<T>()
            {
                Type type = typeof(T);
                return ImplementedBy(type);
            }
            /// <summary>
            /// Only properties with a setter are recorded. A second call on the same entry throws
            /// ArgumentException, because Dictionary.Add meets the same names again.
            /// </summary>
            public void PropertiesAutowired()
            {
                PropertyInfo[] properties = BaseType.GetProperties(BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo property in properties)
                {
                    if (property.CanWrite)
                    {
                        MappedProperties.Add(property.Name, property.PropertyType);
                    }
                }
            }
        }
        #endregion
    }
}
