/*
 * Exposes drawing-wide summary values (file name, folder, size, file times, title, subject,
 * author, keywords, comments, hyperlink base, last saved by, revision number, total editing time,
 * and named custom properties) as extra properties on DBObjects, through the TypeManager
 * descriptor for DBObject. The generic base rejects objects that have no owning Database, then
 * calls the subclass's GetValueInternal. That method fetches the DwgSummaryCacheItem for the
 * Database from DwgSummaryCache and returns one member of it. Fixed descriptors are added by
 * calling the static Init of their own closed base type, while custom descriptors add themselves
 * when constructed. Both shown SetValue overrides throw, so the values are read only.
 */
using System;
using System.Text;

using Autodesk.AutoCAD.ComponentModel;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// T is the concrete descriptor itself (DwgNamePropertyDescriptor passes itself, for example), so
  /// Init can create the one instance to register through the new() constraint; TPropType is the
  /// value type handed to PropertyDescriptorBase.
  /// </summary>
  abstract class DwgSummaryPropertyDescriptorBase<T, TPropType> :
    PropertyDescriptorBase<DatabaseServices.DBObject, TPropType>
  where T : System.ComponentModel.PropertyDescriptor, new()
  {
    object m_lastValue;
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each concrete descriptor has
    /// its own flag and Init registers each of them once, not just whichever is called first.
    /// </summary>
    static bool m_initialized;
    /// <summary>
    /// Called only after GetValue has checked that component is a DBObject with a non-null
    /// Database, so overrides cast and dereference without their own checks.
    /// </summary>
    abstract protected object GetValueInternal(object component);

    protected DwgSummaryPropertyDescriptorBase
      (string globalName, Attribute[] att)
      : base (globalName, att as Attribute[]) { }

    public override object GetValue(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      // Returning null here guards every GetValueInternal override, since each reads
      // dbObj.Database directly; a component of another type, or an object not in a database,
      // yields null instead of an exception.
      if (dbObj == null || dbObj.Database == null)
        return null;

      m_lastValue = GetValueInternal(component);
      return m_lastValue;
    }

    /// <summary>
    /// Writing summary values through the descriptor is not supported; any call throws
    /// System.Exception.
    /// </summary>
    public override void SetValue(object component, object value) {
      throw new System.Exception("The method or operation is not implemented.");
    }

    public override string DisplayName {
      get {
        // Looks up the descriptor's Name in LocalResources, so the label shown depends on a
        // resource entry rather than on the key string itself.
        return LocalResources.GetString(Name);
      }
    }

    public override string Category {
      get {
        // Every summary descriptor, including the custom one below, reports the same
        // "Drawing.Category" resource, which puts them in one group.
        return LocalResources.GetString("Drawing.Category");
      }
    }

    /// <summary>
    /// Creates one T and adds it to the DBObject type descriptor; the per-type flag makes later
    /// calls return early, so repeated calls never add a second copy. It must run before the
    /// property can appear on DBObjects.
    /// </summary>
    public static void Init() {
      if (m_initialized)
        return;

      ITypeDescriptor td = TypeManager.Instance
        [typeof(DatabaseServices.DBObject)];
      T pd = new T();
      td.AddProperty(pd);
      m_initialized = true;
    }
  }

  /// <summary>
  /// Each fixed descriptor follows one pattern: a parameterless constructor, which Init's new()
  /// constraint requires, passes its resource key and no attributes, and GetValueInternal returns
  /// one member of the cached summary. This one returns the file name.
  /// </summary>
  class DwgNamePropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgNamePropertyDescriptor, string>
  {
    public DwgNamePropertyDescriptor()
      : base("AcDxDwgSummaryDwgName", new Attribute[0])
    { }

    /// <summary>
    /// dbObj cannot be null here because GetValue has already filtered out non-DBObjects and
    /// objects without a Database.
    /// </summary>
    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.Filename;
    }
  }

  /// <summary>
  /// Returns the Directory member of the cached summary.
  /// </summary>
  class DwgLocationPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgLocationPropertyDescriptor, string>
  {
    public DwgLocationPropertyDescriptor()
      : base("AcDxDwgSummaryDwgLocation", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.Directory;
    }
  }

  /// <summary>
  /// Declared with int as its property type to match Filesize, which it returns.
  /// </summary>
  class DwgSizePropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgSizePropertyDescriptor, int>
  {
    public DwgSizePropertyDescriptor()
      : base("AcDxDwgSummaryDwgSize", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.Filesize;
    }
  }

  /// <summary>
  /// This and the next two descriptors are declared as DateTime and return the creation, write and
  /// access times respectively.
  /// </summary>
  class DwgCreatedPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgCreatedPropertyDescriptor, DateTime>
  {
    public DwgCreatedPropertyDescriptor()
      : base("AcDxDwgSummaryDwgCreated", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.CreationTime;
    }
  }

  class DwgModifiedPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgModifiedPropertyDescriptor, DateTime>
  {
    public DwgModifiedPropertyDescriptor()
      : base("AcDxDwgSummaryDwgModified", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.WriteTime;
    }
  }

  class DwgAccessedPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgAccessedPropertyDescriptor, DateTime>
  {
    public DwgAccessedPropertyDescriptor()
      : base("AcDxDwgSummaryDwgAccessed", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.AccessTime;
    }
  }

  /// <summary>
  /// Title, subject, author, keywords and comments below each return the matching string member of
  /// the cached item.
  /// </summary>
  class DwgTitlePropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgTitlePropertyDescriptor, string>
  {
    public DwgTitlePropertyDescriptor()
      : base("AcDxDwgSummaryDwgTitle", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgTitle;
    }
  }

  class DwgSubjectPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgSubjectPropertyDescriptor, string>
  {
    public DwgSubjectPropertyDescriptor()
      : base("AcDxDwgSummaryDwgSubject", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgSubject;
    }
  }

  class DwgAuthorPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgAuthorPropertyDescriptor, string>
  {
    public DwgAuthorPropertyDescriptor()
      : base("AcDxDwgSummaryDwgAuthor", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgAuthor;
    }
  }

  class DwgKeywordsPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgKeywordsPropertyDescriptor, string>
  {
    public DwgKeywordsPropertyDescriptor()
      : base("AcDxDwgSummaryDwgKeywords", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgKeywords;
    }
  }

  class DwgCommentsPropertyDescriptor :
    DwgSummaryPropertyDescriptorBase<DwgCommentsPropertyDescriptor, string>
  {
    public DwgCommentsPropertyDescriptor()
      : base("AcDxDwgSummaryDwgComments", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;
      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgComments;
    }
  }

  /// <summary>
  /// Its resource key is spelled "AcDxDwgSummaryDwgHyperLinkBase", with a capital L, so the
  /// resource entry looked up by DisplayName has to use that spelling.
  /// </summary>
  class DwgHyperlinkBasePropertyDescriptor :
    DwgSummaryPropertyDescriptorBase
      <DwgHyperlinkBasePropertyDescriptor, string>
  {
    public DwgHyperlinkBasePropertyDescriptor()
      : base("AcDxDwgSummaryDwgHyperLinkBase", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;

      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgHyperlinkBase;
    }
  }

  class DwgLastSavedByPropertyDescriptor :
  DwgSummaryPropertyDescriptorBase
    <DwgLastSavedByPropertyDescriptor, string>
  {
    public DwgLastSavedByPropertyDescriptor()
      : base("AcDxDwgSummaryDwgLastSavedBy", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;

      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgLastSavedBy;
    }
  }

  class DwgRevisionNumberPropertyDescriptor :
  DwgSummaryPropertyDescriptorBase
    <DwgRevisionNumberPropertyDescriptor, string>
  {
    public DwgRevisionNumberPropertyDescriptor()
      : base("AcDxDwgSummaryDwgRevisionNumber", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;

      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgRevisionNumber;
    }
  }

  /// <summary>
  /// Declared as int and returns DwgTotalEditingTime from the cache.
  /// </summary>
  class DwgTotalEditingTimePropertyDescriptor :
  DwgSummaryPropertyDescriptorBase
    <DwgTotalEditingTimePropertyDescriptor, int>
  {
    public DwgTotalEditingTimePropertyDescriptor()
      : base("AcDxDwgSummaryDwgTotalEditingTime", new Attribute[0])
    { }

    protected override object GetValueInternal(object component) {
      DatabaseServices.DBObject dbObj =
        component as DatabaseServices.DBObject;

      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.DwgTotalEditingTime;
    }
  }

  /// <summary>
  /// DWG Summary Custom property descriptors
  /// </summary>
  class DwgCustomPropertyDescriptor
    : PropertyDescriptorBase<DatabaseServices.DBObject, string>
  {
    /// <summary>
    /// Prefix for the global name: a custom property named "Client" is registered as
    /// "CustomProperty.Client", which keeps it apart from the fixed "AcDxDwgSummary..." names.
    /// </summary>
    private const string kKey = "CustomProperty.";
    /// <summary>
    /// Unprefixed name, used both as the lookup key in the summary cache and as the label shown.
    /// </summary>
    private string m_propName;

    public DwgCustomPropertyDescriptor(string propName)
      : this(propName, new Attribute[0])
    { }

    /// <summary>
    /// Unlike the fixed descriptors, which wait for Init, this constructor adds the new instance to
    /// the DBObject type descriptor itself, so constructing it is what makes the property appear.
    /// </summary>
    public DwgCustomPropertyDescriptor(string propName, Attribute[] att)
      : base(kKey + propName, att as Attribute[])
    {
      m_propName = propName;
      TypeManager manager = TypeManager.Instance;
      ITypeDescriptor td = manager[typeof(DatabaseServices.DBObject)];
      td.AddProperty(this);
    }

    /// <summary>
    /// Same guard as the generic base: returns null for non-DBObjects or objects outside a
    /// database, otherwise the value stored under m_propName in that database's cached summary.
    /// </summary>
    public override object GetValue(object component) {
      DatabaseServices.DBObject dbObj = component as DatabaseServices.DBObject;
      if (dbObj == null || dbObj.Database == null) {
        return null;
      }

      DwgSummaryCacheItem info =
        DwgSummaryCache.GetInfo(dbObj.Database);
      return info.GetCustomProperty(m_propName);
    }

    public override void SetValue(object component, object value) {
      throw new System.Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Shown as the raw property name, since custom names have no resource entry to look up.
    /// </summary>
    public override string DisplayName {
      get {
        return m_propName;
      }
    }

    public override string Category {
      get {
        return LocalResources.GetString("Drawing.Category");
      }
    }
  }
}
