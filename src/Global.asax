<%@ Application Codebehind="Global.asax.cs" Inherits="DrateNo.ZENMEZO.ProofOfIdea.MvcApplication" Language="C#" %>
