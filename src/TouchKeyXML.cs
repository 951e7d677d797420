using System.Xml.Serialization;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TouchKey.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/TouchKey.xsd", IsNullable=false)]
public class TouchKey {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Device")]
    public TouchKeyDevice[] Items;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TouchKey.xsd")]
public class TouchKeyDevice {
    
    /// <remarks/>
    public string Serialnumber;
    
    /// <remarks/>
    public ushort Contrast;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ContrastSpecified;
    
    /// <remarks/>
    public ushort Backlight;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BacklightSpecified;
    
    /// <remarks/>
    public ushort NumberOfLayers;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NumberOfLayersSpecified;
    
    /// <remarks/>
    public ushort NumberOfGraphics;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NumberOfGraphicsSpecified;
    
    /// <remarks/>
    public ushort NumberOfText;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NumberOfTextSpecified;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("Layer", typeof(TouchKeyDeviceLayersLayer))]
    public TouchKeyDeviceLayersLayer[] Layers;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("graphic", typeof(TouchKeyDeviceGraphicsGraphic))]
    public TouchKeyDeviceGraphicsGraphic[] graphics;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("txt", typeof(TouchKeyDeviceTextTxt))]
    public TouchKeyDeviceTextTxt[] text;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TouchKey.xsd")]
public class TouchKeyDeviceLayersLayer {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TouchKey.xsd")]
public class TouchKeyDeviceTextTxt {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TouchKey.xsd")]
public class TouchKeyDeviceGraphicsGraphic {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value;
}
