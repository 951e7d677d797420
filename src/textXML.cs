using System.Xml.Serialization;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Text.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/Text.xsd", IsNullable=false)]
public class NewDataSetText {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("text")]
    public text[] Items;
}

/// <remarks/>
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/Text.xsd", IsNullable=false)]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Text.xsd")]
public class text {
    
    /// <remarks/>
    public string name;
    
    /// <remarks/>
    public string showinlayer;
    
    /// <remarks/>
    public ushort keytostart;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool keytostartSpecified;
    
    /// <remarks/>
    public bool erasedisplay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool erasedisplaySpecified;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("textfield")]
    public textTextfield[] textfield;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Text.xsd")]
public class textTextfield {
    
    /// <remarks/>
    public ushort xpixel;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool xpixelSpecified;
    
    /// <remarks/>
    public ushort ypixel;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ypixelSpecified;
    
    /// <remarks/>
    public ushort wpixel;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool wpixelSpecified;
    
    /// <remarks/>
    public ushort hpixel;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool hpixelSpecified;
    
    /// <remarks/>
    public ushort font;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool fontSpecified;
    
    /// <remarks/>
    public bool inverse;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool inverseSpecified;
    
    /// <remarks/>
    public bool setunderline;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool setunderlineSpecified;
    
    /// <remarks/>
    public string textstring;
    
    /// <remarks/>
    public byte textmode;
}
