/*
 * Holds the outcome of an underlay attach prompt: a PromptStatus and, when attaching succeeded,
 * the ObjectId of the attached underlay.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Underlay
{
    public class PromptAttachResult
    {
        PromptStatus m_status;
        ObjectId m_underlayId;
        
        /// <summary>
        /// Defaults to Cancel. This form and the status form leave UnderlayId at the default
        /// ObjectId, so the id has meaning only when set by the id constructor.
        /// </summary>
        public PromptAttachResult()
        {
            m_status = PromptStatus.Cancel;
        }
        public PromptAttachResult(PromptStatus status)
        {
            m_status = status;
        }
        public PromptAttachResult(ObjectId id)
        {
            m_status = PromptStatus.OK;
            m_underlayId = id;
        }
        public PromptStatus Status
        {
            get
            {
                return m_status;
            }
        }
        public ObjectId UnderlayId
        {
            get
            {
                return m_underlayId;
            }
        }
    }
}
