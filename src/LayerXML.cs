using System.Xml.Serialization;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/layer.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/layer.xsd", IsNullable=false)]
public class NewDataSet {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Layer")]
    public Layer[] Items;
}

/// <remarks/>
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/layer.xsd", IsNullable=false)]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/layer.xsd")]
public class Layer {
    
    /// <remarks/>
    public string name;
    
    /// <remarks/>
    public ushort index;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool indexSpecified;
    
    /// <remarks/>
    public ushort keytostart;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("buttondata", typeof(LayerButtonsButtondata), IsNullable=false)]
    public LayerButtonsButtondata[] buttons;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/layer.xsd")]
public class LayerButtonsButtondata {
    
    /// <remarks/>
    public bool beep;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool beepSpecified;
    
    /// <remarks/>
    public ushort beepfreq;
    
    /// <remarks/>
    public ushort beepduration;
    
    /// <remarks/>
    public bool inverse;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool inverseSpecified;
    
    /// <remarks/>
    public bool keyboardoutput;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool keyboardoutputSpecified;
    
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
    public string text;
    
    /// <remarks/>
    public byte textmode;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool textmodeSpecified;
    
    /// <remarks/>
    public byte framemode;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool framemodeSpecified;
    
    /// <remarks/>
    public ushort font;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool fontSpecified;
    
    /// <remarks/>
    public byte touchindex;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool touchindexSpecified;
    
    /// <remarks/>
    public bool press;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool pressSpecified;
    
    /// <remarks/>
    public string startlayer;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("buttonvalue")]
    public LayerButtonsButtondataButtonvalue[] buttonvalue;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/layer.xsd")]
public class LayerButtonsButtondataButtonvalue {
    
    /// <remarks/>
    public byte vk_code;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool vk_codeSpecified;
    
    /// <remarks/>
    public bool make;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool makeSpecified;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("scan_code", IsNullable=true)]
    public LayerButtonsButtondataButtonvalueScan_code[] scan_code;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/layer.xsd")]
public class LayerButtonsButtondataButtonvalueScan_code {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTextAttribute()]
    public byte Value;
}
