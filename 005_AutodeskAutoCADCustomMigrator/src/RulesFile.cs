using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class Migration {
    
    private MigrationAppProfile[] appProfileField;
    
    private string fileVersionField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("AppProfile")]
    public MigrationAppProfile[] AppProfile {
        get {
            return this.appProfileField;
        }
        set {
            this.appProfileField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FileVersion {
        get {
            return this.fileVersionField;
        }
        set {
            this.fileVersionField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfile {
    
    private string versionNameField;
    
    private string[] releaseField;
    
    private MigrationAppProfileEnvVar[] envVarField;
    
    private MigrationAppProfileRegNode[] regNodeField;
    
    private MigrationAppProfileTransRule[] transRuleField;
    
    private MigrationAppProfileToolPaletteIDs toolPaletteIDsField;
    
    /// <remarks/>
    public string VersionName {
        get {
            return this.versionNameField;
        }
        set {
            this.versionNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Release")]
    public string[] Release {
        get {
            return this.releaseField;
        }
        set {
            this.releaseField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("EnvVar")]
    public MigrationAppProfileEnvVar[] EnvVar {
        get {
            return this.envVarField;
        }
        set {
            this.envVarField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("RegNode")]
    public MigrationAppProfileRegNode[] RegNode {
        get {
            return this.regNodeField;
        }
        set {
            this.regNodeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("TransRule")]
    public MigrationAppProfileTransRule[] TransRule {
        get {
            return this.transRuleField;
        }
        set {
            this.transRuleField = value;
        }
    }
    
    /// <remarks/>
    public MigrationAppProfileToolPaletteIDs ToolPaletteIDs {
        get {
            return this.toolPaletteIDsField;
        }
        set {
            this.toolPaletteIDsField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfileEnvVar {
    
    private string nameField;
    
    private string valueField;
    
    /// <remarks/>
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfileRegNode {
    
    private MigrationAppProfileRegNodeRegTree regTreeField;
    
    private string nodeNameField;
    
    /// <remarks/>
    public MigrationAppProfileRegNodeRegTree RegTree {
        get {
            return this.regTreeField;
        }
        set {
            this.regTreeField = value;
        }
    }
    
    /// <remarks/>
    public string NodeName {
        get {
            return this.nodeNameField;
        }
        set {
            this.nodeNameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfileTransRule {
    
    private string srcRegKeyField;
    
    private string logStringField;
    
    private string srcReleaseField;
    
    private MigrationAppProfileTransRuleAction actionField;
    
    private string extensionField;

    private string defaultLocationField;
    
    /// <remarks/>
    public MigrationAppProfileTransRule() {
        this.srcReleaseField = "ALL";
    }

    /// <remarks/>
    public string SrcRegKey {
        get {
            return this.srcRegKeyField;
        }
        set {
            this.srcRegKeyField = value;
        }
    }
    
    /// <remarks/>
    public string LogString {
        get {
            return this.logStringField;
        }
        set {
            this.logStringField = value;
        }
    }
    
    /// <remarks/>
    public string SrcRelease {
        get {
            return this.srcReleaseField;
        }
        set {
            this.srcReleaseField = value;
        }
    }
    
    /// <remarks/>
    public MigrationAppProfileTransRuleAction Action {
        get {
            return this.actionField;
        }
        set {
            this.actionField = value;
        }
    }
    
    /// <remarks/>
    public string Extension {
        get {
            return this.extensionField;
        }
        set {
            this.extensionField = value;
        }
    }

    /// <remarks/>
    public string DefaultLocation {
        get {
            return this.defaultLocationField;
        }
        set {
            this.defaultLocationField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfileToolPaletteIDs {
    
    private MigrationAppProfileToolPaletteIDsItem[] itemField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Item")]
    public MigrationAppProfileToolPaletteIDsItem[] Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class MigrationAppProfileToolPaletteIDsItem {
    
    private string idField;

    private string fileField;
    
    private MigrationAppProfileToolPaletteIDsItemType typeField;
    
    private bool typeFieldSpecified;
    
    private string addedField;
    
    private string removedField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string File {
        get {
            return this.fileField;
        }
        set {
            this.fileField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public MigrationAppProfileToolPaletteIDsItemType Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get {
            return this.typeFieldSpecified;
        }
        set {
            this.typeFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="gYear")]
    public string Added {
        get {
            return this.addedField;
        }
        set {
            this.addedField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="gYear")]
    public string Removed {
        get {
            return this.removedField;
        }
        set {
            this.removedField = value;
        }
    }
}
