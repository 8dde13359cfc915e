/*
 * Loads an encrypted XML document into memory and answers XPath queries against it. The queries
 * return region code-to-URL pairs, patch IDs, a base URL, a patch download URL and size, and the
 * two condition nodes used to decide whether a patch applies. LoadConfigurationFile is expected to
 * run first. Every query checks XmlConfiguration for null and returns an empty or sentinel result
 * instead of throwing. A failed load sets XmlConfiguration to null, so all later queries return
 * their defaults until a load succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using PELVOVANCare.Utilities.KeyUtilities;


namespace HttpUpdate.ManualUpdate
{
  public class ConfigurationManager
  {
    #region XMLNode
    /// <summary>
    /// The paths use "//" between steps, so each named element may appear at any depth below the
    /// previous one, not only as a direct child.
    /// </summary>
    public const string RegionNode = @"//Configuration//Base//SonyRegion";
    public const string PatchIdListNode = @"//vaionotification//PatchIDList//Item";
    public const string XmlBaseUrlNode = @"//vaionotification//XMLBaseURL";
    public const string DownloadPatchUrlNode = @"//vaiodetailinfo//Attribute//DownloadURL";
    public const string DownloadPatchSizeNode = @"//vaiodetailinfo//Attribute//FileSize";
    public const string ApplyConditionNode = @"//vaiodetailinfo//ApplyCondition";
    public const string ApplyJudgeConditionNode = @"//vaiodetailinfo//ApplyJudgeCondition";
    #endregion

    #region XMLAttribute
    public const string CodeItem = "code";
    public const string UrlItem = "url";
    public const string IdItem = "id";
    public const string LastUpdateItem = "lastupdate";
    #endregion

    /// <summary>
    /// Being settable, it lets a caller assign an already parsed document instead of calling
    /// LoadConfigurationFile.
    /// </summary>
    public XmlDocument XmlConfiguration { get; set; }


    public Dictionary<string, string> GetVaioBaseServer()
    {
      var regionList = new Dictionary<string, string>();
      if (this.XmlConfiguration != null)
      {
        try
        {
          var nlregion = this.XmlConfiguration.SelectNodes(ConfigurationManager.RegionNode);

          if ((nlregion == null) || (nlregion.Count == 0))
          {
            return regionList;
          }
          foreach (XmlNode vaioBaseConfig in nlregion)
          {
            var regionAttribute = vaioBaseConfig.Attributes;

            // Elements missing either attribute are skipped without failing the whole list.
            if ((regionAttribute != null) && (regionAttribute.GetNamedItem(ConfigurationManager.CodeItem) != null) &&
                  (regionAttribute.GetNamedItem(ConfigurationManager.UrlItem) != null))
            {
              // Indexer assignment means a repeated region code keeps the URL of the last matching
              // element, where Add would throw.
              regionList[regionAttribute.GetNamedItem(ConfigurationManager.CodeItem).Value] =
                  regionAttribute.GetNamedItem(ConfigurationManager.UrlItem).Value;
            }
          }      
        }
        catch
        {
          // Any exception discards partial results, so the caller sees either the full map or an
          // empty one.
          regionList = new Dictionary<string, string>();
        }
      }

      return regionList;
    }

    public Collection<string> GetPatchXmlFile()
    {
      var xmlList = new Collection<string>();
      if (this.XmlConfiguration != null)
      {
        try
        {
          var nlPatchLists = this.XmlConfiguration.SelectNodes(ConfigurationManager.PatchIdListNode);

          if ((nlPatchLists == null) || (nlPatchLists.Count == 0))
          {
            return xmlList;
          }
          foreach (XmlNode vaioPatchLists in nlPatchLists)
          {
            var patchAttribute = vaioPatchLists.Attributes;

            // An item needs both an id and a lastupdate attribute to be listed, though only the id
            // is returned.
            if ((patchAttribute != null) && (patchAttribute.GetNamedItem(ConfigurationManager.IdItem) != null) &&
                  (patchAttribute.GetNamedItem(ConfigurationManager.LastUpdateItem) != null))
            {
              xmlList.Add(patchAttribute.GetNamedItem(ConfigurationManager.IdItem).Value);
            }
          }
        }
        catch
        {
          xmlList = new Collection<string>();
        }
      }

      return xmlList;
    }

    public string GetPatchBaseUrl()
    {
      var baseUrl = string.Empty;
      if (this.XmlConfiguration != null)
      {
        try
        {
          // SelectSingleNode takes the first match in document order; later occurrences are
          // ignored.
          var nlXmlBaseUrl = this.XmlConfiguration.SelectSingleNode(ConfigurationManager.XmlBaseUrlNode);

          if (nlXmlBaseUrl != null)
          {
            baseUrl = nlXmlBaseUrl.InnerText;
          }
        }
        catch
        {
          baseUrl = string.Empty;
        }
      }

      return baseUrl;
    }

    public string GetPatchDownloadUrl()
    {
      var pathUrl = string.Empty;
      if (this.XmlConfiguration != null)
      {
        try
        {
          var nlPatchPath = this.XmlConfiguration.SelectSingleNode(ConfigurationManager.DownloadPatchUrlNode);

          if (nlPatchPath != null)
          {
            pathUrl = nlPatchPath.InnerText;
          }
        }
        catch
        {
          pathUrl = string.Empty;
        }
      }

      return pathUrl;
    }

    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "specified by design.")]
    public double GetPatchDownloadSize()
    {
      // -1 marks "size unknown". It stays -1 when no document is loaded or the FileSize node is
      // missing, because TryParse is then never called.
      var patchSize = -1d;
      if (this.XmlConfiguration != null)
      {
        try
        {
          var nlPatchSize = this.XmlConfiguration.SelectSingleNode(ConfigurationManager.DownloadPatchSizeNode);

          // On failure TryParse writes 0 into patchSize, so the reset restores the -1 sentinel;
          // text such as "12MB" would otherwise come back as 0.
          if ((nlPatchSize != null) && (!double.TryParse(nlPatchSize.InnerText, out patchSize)))
          {
            patchSize = -1.0;  // convert failed
          }
        }
        catch
        {
          patchSize = -1.0;
        }
      }

      return patchSize;
    }

    public IXPathNavigable GetPatchApplyCondition()
    {
      XmlNode applyCondition = null;
      if (this.XmlConfiguration != null)
      {
        try
        {
          // The node is returned from the loaded document itself, not as a copy; PatchInfo casts
          // it back to XmlNode.
          applyCondition = this.XmlConfiguration.SelectSingleNode(ConfigurationManager.ApplyConditionNode);          
        }
        catch
        {
          applyCondition = null;
        }
      }

      return applyCondition;
    }

    public IXPathNavigable GetPatchApplyJudgeCondition()
    {
      XmlNode applyJudgeCondition = null;
      if (this.XmlConfiguration != null)
      {
        try
        {
          applyJudgeCondition = this.XmlConfiguration.SelectSingleNode(ConfigurationManager.ApplyJudgeConditionNode);  
        }
        catch
        {
          applyJudgeCondition = null;
        }
      }

      return applyJudgeCondition;
    }

    public void LoadConfigurationFile(string configurationUrl)
    {
      try
      {
        // Make sure Configuration instance is not null
        if (this.XmlConfiguration == null)
        {
          // Creates the document on first use or after a failed load has set it to null.
          this.XmlConfiguration = new XmlDocument();
        }
       
        // Clears content from any earlier load before reading the new file into the same instance.
        this.XmlConfiguration.RemoveAll();
        var file = new MemoryStream();
        // Decrypts the file at the given path into the memory stream, which is then parsed as XML.
        Aes.DecryptFile(configurationUrl, ref file);

        this.XmlConfiguration.Load(file);
      }
      catch
      {
        // Any failure, in decryption or in parsing, leaves XmlConfiguration null, which every
        // query method treats as "no configuration".
        this.XmlConfiguration = null;
      }
    }
  }
}
