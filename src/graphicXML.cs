using System.Xml.Serialization;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Graphic.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/Graphic.xsd", IsNullable=false)]
public class NewDataSetGraphic {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("graphic")]
    public graphic[] Items;
}

/// <remarks/>
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/Graphic.xsd", IsNullable=false)]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Graphic.xsd")]
public class graphic {
    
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
    [System.Xml.Serialization.XmlElementAttribute("graphicfield")]
    public graphicGraphicfield[] graphicfield;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/Graphic.xsd")]
public class graphicGraphicfield {
    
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
    public ushort index;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool indexSpecified;
    
    /// <remarks/>
    public bool animated;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool animatedSpecified;
}
