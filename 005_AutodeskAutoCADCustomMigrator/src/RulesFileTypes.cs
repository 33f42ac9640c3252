/*
 * The three types of the rules file (ValraTro.xml) that RulesFile.cs uses but does not hold (written
 * for the build): the actions a translation rule can name, the registry tree of a rule's node, and the
 * type of a listed tool-palette item (the serializer needs at least one value in each).
 */

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum MigrationAppProfileTransRuleAction {
    Migrate,
    ForceMigrate,
    Copy,
    Ignore,
    ZipMigrate,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum MigrationAppProfileRegNodeRegTree {
    HKEY_CURRENT_USER,
    HKEY_LOCAL_MACHINE,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum MigrationAppProfileToolPaletteIDsItemType {
    Catalog,
    Palette,
}
